/*
 * Times a scope: the watch starts when constructed, and disposing it, as at the end of a using
 * block, logs the elapsed milliseconds under the prefix when logging is on, then stops.
 */
using System;
using System.Diagnostics;

using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Utils
{
  internal class AutoStopWatch : Stopwatch, IDisposable
  {
    private readonly bool _log;
    private readonly string _prefix;

    public AutoStopWatch(string prefix, bool log = true)
    {
      this._log   = log;
      this._prefix = prefix;

      Start();
    }

    public void Dispose()
    {
      if (_log)
        RhinoCode.Logger.Debug($"{_prefix}: {ElapsedMilliseconds}ms");
      Stop();
    }
  }
}
