/*
 * Decodes the bytes a run writes as UTF-8, buffers the text, and hands it to the console
 * terminal's text area as normal or error output, depending on which factory built the stream.
 * Without the Lines kind, each Write is flushed at once. With it, text waits until a newline
 * arrives, and an unterminated tail goes out only on Flush or Dispose. Each send runs through
 * Application.Invoke when an Eto application exists, so the terminal is written on the UI thread.
 */
using System.Text;

using Eto.Forms;

using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor;

namespace RhinoCodeEditor
{
    /// <summary>
    /// An output or error stream of a run, written to the editor's terminal. UTF-8 text written to
    /// it appears in the terminal as it comes, or one whole line at a time for the Lines kind.
    /// </summary>
    public sealed class CodeEditorStream : Stream
    {
        private readonly ITerminal _terminal;
        private readonly bool _isError;
        private readonly bool _byLine;
        /// <summary>
        /// The decoder keeps state between Write calls, so a multi-byte character split across two
        /// writes is decoded once both halves have arrived.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _pending = new();

        private CodeEditorStream(ITerminal terminal, bool isError, BuildKind kind)
        {
            _terminal = terminal;
            _isError = isError;
            _byLine = kind == BuildKind.Lines;
        }

        internal static CodeEditorStream CreateStandardOutput(BuildKind kind, RCE rce) => new(rce.Console.Terminal.TextArea, false, kind);

        internal static CodeEditorStream CreateStandardError(BuildKind kind, RCE rce) => new(rce.Console.Terminal.TextArea, true, kind);

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var chars = new char[_decoder.GetCharCount(buffer, offset, count)];
            _decoder.GetChars(buffer, offset, count, chars, 0);
            _pending.Append(chars);

            if (!_byLine)
            {
                Flush();
                return;
            }

            var text = _pending.ToString();
            // The cut is at the last newline. For pending "a\nb\nc", end is 3, so "a\nb\n" is sent
            // and "c" stays buffered.
            var end = text.LastIndexOf('\n');
            if (end >= 0)
            {
                _pending.Remove(0, end + 1);
                Send(text[..(end + 1)]);
            }
        }

        public override void Flush()
        {
            if (_pending.Length == 0)
                return;
            var text = _pending.ToString();
            _pending.Clear();
            Send(text);
        }

        private void Send(string text)
        {
            void write()
            {
                if (_isError) _terminal.WriteError(text);
                else _terminal.Write(text);
            }

            // Invoke waits until the write has run on the UI thread. Without an application, the
            // terminal is written on the calling thread.
            if (Application.Instance is { } app) app.Invoke(write);
            else write();
        }

        protected override void Dispose(bool disposing)
        {
            // Flushing here sends a tail that never got its newline, which would otherwise be
            // lost.
            if (disposing)
                Flush();
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
