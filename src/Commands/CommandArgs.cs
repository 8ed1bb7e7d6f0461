using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Arguments for commands related to <see cref="ICode"/>.
/// </summary>
public class CommandArgs : EventArgs
{
    /// <summary>
    /// The code on which the command must execute.
    /// </summary>
    public ICode? TargetCode { get; }

    public CommandArgs()
    {

    }

    /// <summary>
    /// TargetCode stays null when the parameterless constructor is used.
    /// </summary>
    public CommandArgs(ICode? code) : base()
    {
        TargetCode = code;
    }

    public bool Cancel { get; set; }
}
