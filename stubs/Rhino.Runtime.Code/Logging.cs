// Stand-in for the host's code runtime (Rhino.Runtime.Code.Logging): the runtime's log, whose
// lines the logs window shows.
using System.Text;

namespace Rhino.Runtime.Code.Logging;

public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Critical,
}

public class LoggerWriteEventArgs : EventArgs
{
    public LoggerWriteEventArgs(LogLevel level, string message, string formattedMessage)
    {
        Level = level;
        Message = message;
        FormattedMessage = formattedMessage;
    }

    public LogLevel Level { get; }
    public string Message { get; }
    public string FormattedMessage { get; }
}

/// <summary>
/// Keeps every logged line; each line raises <see cref="MessageLogged"/>.
/// </summary>
public class Logger
{
    private readonly StringBuilder _text = new();
    private readonly object _lock = new();

    public string Text
    {
        get { lock (_lock) return _text.ToString(); }
    }

    public event EventHandler<LoggerWriteEventArgs> MessageLogged;

    public void Debug(string message) => Write(LogLevel.Debug, message);
    public void Info(string message) => Write(LogLevel.Info, message);
    public void Warn(string message) => Write(LogLevel.Warning, message);
    public void Error(string message) => Write(LogLevel.Error, message);

    private void Write(LogLevel level, string message)
    {
        var formatted = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{(level == LogLevel.Warning ? "WARN" : level.ToString().ToUpperInvariant())}] {message}{Environment.NewLine}";
        lock (_lock)
            _text.Append(formatted);
        MessageLogged?.Invoke(this, new LoggerWriteEventArgs(level, message, formatted));
    }
}
