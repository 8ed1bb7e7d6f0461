/*
 * Terminal colors and effects, plus the contract for an output panel. The panel takes plain, line
 * and error text, can copy or clear it, and reports context-menu clicks, added error text and
 * clearing. Font and Zoom are settable.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls;

internal enum TerminalColor
{
    Black = 0,
    Red = 1,
    Green = 2,
    Yellow = 3,
    Blue = 4,
    Magenta = 5,
    Cyan = 6,
    White = 7,
    Reset = 8,
    Default = 9,

    /// <summary>
    /// Each bright variant sits 60 above its base color, so BrightRed is 61 and BrightWhite is 67.
    /// </summary>
    BrightBlack = Black + 60,
    BrightRed = Red + 60,
    BrightGreen = Green + 60,
    BrightYellow = Yellow + 60,
    BrightBlue = Blue + 60,
    BrightMagenta = Magenta + 60,
    BrightCyan = Cyan + 60,
    BrightWhite = White + 60,
}

internal enum TerminalEffect
{
    Reset = 0,
    SetForground = 38,
    SetBackground = 48,
}

internal delegate void TerminalEventHandler(ITerminal terminal);

internal interface ITerminal
{
    string Text { get; }

    bool HasText { get; }

    void Write(string text);

    void WriteError(string text);

    void WriteLine(string text);

    void CopyText();

    void ClearText();

    event EventHandler<MouseEventArgs> ContextMenu;

    event TerminalEventHandler ErrorTextAdded;

    event TerminalEventHandler TextCleared;

    Font Font { get; set; }

    float Zoom { get; set; }
}
