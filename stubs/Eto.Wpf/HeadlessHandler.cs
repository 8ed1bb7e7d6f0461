// Stand-in for Eto.Wpf's handlers: one DispatchProxy-based handler for any Eto handler interface,
// keeping its properties in a dictionary and raising the widget's On<Property>Changed when a value
// changes. Subclasses (Handlers.cs) add behaviour where it matters.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Wpf;

public class HeadlessHandler : DispatchProxy
{
    readonly Dictionary<string, object> values = new();

    public Widget Widget { get; set; }

    /// <summary>The Eto handler interface this handler stands for.</summary>
    public Type Interface { get; set; }

    public string ID { get; set; }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        try
        {
            return Call(method, method.Name, args ?? []);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }

    /// <summary>Handles a call on the handler interface; override to add behaviour.</summary>
    protected virtual object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "get_Widget": return Widget;
            case "set_Widget": Widget = (Widget)args[0]; return null;
            case "get_ID": return ID;
            case "set_ID": ID = (string)args[0]; return null;
            case "get_VisualControls": return Widget is Container c ? c.Controls : Array.Empty<Control>();
            case "get_Width": return Size.Width;
            case "set_Width": Set("Size", new Size((int)args[0], Size.Height)); return null;
            case "get_Height": return Size.Height;
            case "set_Height": Set("Size", new Size(Size.Width, (int)args[0])); return null;
            // GetPreferredSize gives the stored size, or the default size when none was set,
            // rather than measuring the control's content as the WPF handlers do.
            case "GetPreferredSize": return (SizeF)Size;
            // As on the desktop, an index past a list's items selects nothing.
            case "set_SelectedIndex" when Widget is ListControl list && (int)args[0] >= (list.DataStore?.Count() ?? 0):
                Set("SelectedIndex", -1);
                return null;
            case "Append" when args.Length == 2 && args[0] is string more:
                Set("Text", Get<string>("Text") + more);
                return null;
            case "SelectAll" when method.DeclaringType != typeof(Grid.IHandler):
                Set("SelectedText", Get<string>("Text"), false);
                return null;
            case "get_TextLength": return Get<string>("Text")?.Length ?? 0;
            case "set_Content" when args[0] is Control content && Widget is Control panel:
                // Content put into a window that is shown is shown with it.
                Set("Content", content);
                if (panel.ParentWindow is Window window && window.Visible && Platform.OpenWindows.Contains(window))
                    Forms.WindowHandler.RaiseShown(content);
                return null;
        }
        if (name.StartsWith("get_") && args.Length == 0)
            return Get(name[4..], method.ReturnType);
        if (name.StartsWith("set_") && args.Length == 1)
        {
            Set(name[4..], args[0]);
            return null;
        }
        // Any other handler method does nothing here and returns the default value for its return
        // type, where the WPF handlers would act on a native control.
        return DefaultValue(name, method.ReturnType);
    }

    public Size Size => Get<Size>("Size");

    /// <summary>The size of a control that was given none.</summary>
    public static readonly Size DefaultSize = new(100, 24);

    public bool Has(string name) => values.ContainsKey(name);

    public T Get<T>(string name) => (T)Get(name, typeof(T));

    public object Get(string name, Type type)
    {
        if (values.TryGetValue(name, out var value))
            return value;
        value = DefaultValue(name, type);
        if (value != null && !type.IsValueType && type != typeof(string))
            values[name] = value;
        return value;
    }

    /// <summary>Stores a value; raises On{name}Changed on the widget when it changed.</summary>
    public void Set(string name, object value, bool raise = true)
    {
        var old = values.TryGetValue(name, out var o) ? o : value == null ? null : DefaultValue(name, value.GetType());
        values[name] = value;
        if (raise && Widget != null && !Equals(old, value))
            Changed(name);
    }

    public void Remove(string name) => values.Remove(name);

    protected virtual void Changed(string name) => Reflect.Raise(Widget, "On" + name + "Changed", EventArgs.Empty);

    protected virtual object DefaultValue(string name, Type type)
    {
        switch (name)
        {
            case "Visible" or "Enabled" or "RecurseToChildren" or "ShowHeader" or "Closeable" or "Resizable"
                or "Maximizable" or "Minimizable" or "ShowInTaskbar" or "QuitIsSupported" or "IsActive"
                or "AllowEmptySelection" when type == typeof(bool):
                return true;
            case "SelectedIndex" or "CurrentFilterIndex" when type == typeof(int):
                return -1;
            case "Size" when type == typeof(Size):
                return Widget is Window ? new Size(800, 600) : DefaultSize;
            case "Opacity" when type == typeof(double):
                return 1.0;
            case "MaxValue" when type == typeof(double):
                return double.MaxValue;
            case "MinValue" when type == typeof(double):
                return double.MinValue;
            case "MaxValue" when type == typeof(int):
                return 100;
            case "Increment" when type == typeof(double):
                return 1.0;
            case "Text" or "Title" or "FileName" when type == typeof(string):
                return "";
        }
        if (type == typeof(void))
            return null;
        if (type == typeof(Font))
            return SystemFonts.Default();
        if (type == typeof(Color) && name.Contains("Text", StringComparison.Ordinal))
            return Colors.Black;
        if (type == typeof(Color) && name.Contains("Background", StringComparison.Ordinal))
            return Colors.White;
        if (type.IsValueType)
            return Activator.CreateInstance(type);
        if (name != "DataStore" && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            return Array.CreateInstance(type.GetGenericArguments()[0], 0);
        return null;
    }
}

/// <summary>Reflection helpers for reaching the protected On... methods of Eto widgets.</summary>
public static class Reflect
{
    static readonly ConcurrentDictionary<(Type, string, Type), MethodInfo> cache = new();

    /// <summary>Calls the widget's (possibly protected or internal) method <paramref name="method"/>(arg), if it has one.</summary>
    public static bool Raise(object target, string method, object arg)
    {
        if (target == null)
            return false;
        var argType = arg?.GetType() ?? typeof(EventArgs);
        var m = cache.GetOrAdd((target.GetType(), method, argType), key =>
        {
            for (var t = key.Item1; t != null; t = t.BaseType)
            {
                var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters() is { Length: 1 } p && p[0].ParameterType.IsAssignableFrom(key.Item3));
                if (found != null)
                    return found;
            }
            return null;
        });
        if (m == null)
            return false;
        try
        {
            m.Invoke(target, [arg]);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
        return true;
    }

    /// <summary>Calls a parameterless (possibly non-public) method.</summary>
    public static void Call(object target, string method)
    {
        var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        try
        {
            m?.Invoke(target, null);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
    }
}
