// Stand-in for the WPF dispatcher: the one UI thread's loop that runs posted actions and UITimer
// ticks; nested loops serve modal dialogs.
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace Eto.Wpf;

public static class UiLoop
{
    static readonly object gate = new();
    static readonly Queue<Action> queue = new();
    static readonly List<Forms.UITimerHandler> timers = new();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static int depth;
    static int idleDepth = -1;
    static bool quit;

    public static Thread Thread { get; internal set; }

    public static bool IsUIThread => Thread.CurrentThread == Thread;

    /// <summary>Depth of nested loops the UI thread is in (1 = the application's loop).</summary>
    public static int Depth => depth;

    internal static double Now => clock.Elapsed.TotalSeconds;

    public static void Post(Action action)
    {
        lock (gate)
        {
            queue.Enqueue(action);
            Monitor.PulseAll(gate);
        }
    }

    /// <summary>Runs <paramref name="action"/> on the UI thread and waits for it.</summary>
    public static void Invoke(Action action)
    {
        if (IsUIThread || Thread == null)
        {
            action();
            return;
        }
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        Post(() =>
        {
            try { action(); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            finally { done.Set(); }
        });
        done.Wait();
        error?.Throw();
    }

    /// <summary>
    /// Runs <paramref name="action"/> on the UI thread; returns when it has finished and the loop is
    /// idle, or when the loop is idle inside a modal loop the action opened.
    /// </summary>
    public static void Run(Action action)
    {
        if (IsUIThread || Thread == null)
        {
            action();
            return;
        }
        ExceptionDispatchInfo error = null;
        bool finished = false, returned = false;
        int startDepth = int.MaxValue;
        Post(() =>
        {
            startDepth = depth;
            try { action(); }
            catch (Exception ex)
            {
                error = ExceptionDispatchInfo.Capture(ex);
                lock (gate)
                {
                    // The caller went on while the action waited in a modal loop: nobody to throw to.
                    if (returned)
                        ReportUnhandled(ex);
                }
            }
            finally
            {
                lock (gate)
                {
                    finished = true;
                    Monitor.PulseAll(gate);
                }
            }
        });
        lock (gate)
        {
            while (!(idleDepth >= 0 && (finished || idleDepth > startDepth)) && !(quit && finished) && Thread.IsAlive)
                Monitor.Wait(gate, 100);
            returned = true;
        }
        error?.Throw();
    }

    internal static void AddTimer(Forms.UITimerHandler timer)
    {
        lock (gate)
        {
            if (!timers.Contains(timer))
                timers.Add(timer);
            Monitor.PulseAll(gate);
        }
    }

    internal static void RemoveTimer(Forms.UITimerHandler timer)
    {
        lock (gate)
            timers.Remove(timer);
    }

    internal static void Quit()
    {
        lock (gate)
        {
            quit = true;
            Monitor.PulseAll(gate);
        }
    }

    /// <summary>Runs the loop until <paramref name="done"/> is true or the application quits.</summary>
    public static void Loop(Func<bool> done)
    {
        depth++;
        try
        {
            while (!quit && !done())
            {
                Action next = null;
                lock (gate)
                {
                    if (queue.Count == 0)
                    {
                        var wait = NextTimerWait();
                        if (wait != 0)
                        {
                            idleDepth = depth;
                            Monitor.PulseAll(gate);
                            Monitor.Wait(gate, wait);
                            idleDepth = -1;
                        }
                    }
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                }
                if (next != null)
                    Execute(next);
                RunTimers();
            }
        }
        finally
        {
            depth--;
        }
    }

    /// <summary>Runs what is queued now, without waiting (Application.RunIteration).</summary>
    public static void RunIteration()
    {
        int count;
        lock (gate)
            count = queue.Count;
        for (int i = 0; i < count; i++)
        {
            Action next;
            lock (gate)
            {
                if (queue.Count == 0)
                    break;
                next = queue.Dequeue();
            }
            Execute(next);
        }
        RunTimers();
    }

    static int NextTimerWait()
    {
        if (timers.Count == 0)
            return 1000;
        var next = timers.Min(t => t.Due) - Now;
        return next <= 0 ? 0 : Math.Min(1000, (int)Math.Ceiling(next * 1000));
    }

    static void RunTimers()
    {
        Forms.UITimerHandler[] due;
        lock (gate)
        {
            var now = Now;
            due = timers.Where(t => t.Due <= now).ToArray();
        }
        foreach (var timer in due)
            Execute(timer.Tick);
    }

    internal static void Execute(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            ReportUnhandled(ex);
        }
    }

    internal static void ReportUnhandled(Exception ex)
    {
        Console.Error.WriteLine("Unhandled exception on the UI thread: " + ex);
        var app = Eto.Forms.Application.Instance;
        if (app != null)
            Reflect.Raise(app, "OnUnhandledException", new Eto.UnhandledExceptionEventArgs(ex, false));
    }
}

/// <summary>Posts continuations of awaited tasks on the UI thread back to its loop.</summary>
public class UiSynchronizationContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => UiLoop.Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;
}
