/*
 * Moves a code within the active state's order by passing on a target id and two indexes. It does
 * nothing unless arguments were supplied through Execute(CodeReorderArgs).
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.reorderCode", Keys.None, true, false)]
  sealed class CodeReorderCommand : WithCodeCommand, ICommandWithArgs<CodeReorderCommand.CodeReorderArgs>
  {
    /// <summary>
    /// Carries the code id and both indexes exactly as given; no range check is made here, so
    /// ReorderCode receives the raw values.
    /// </summary>
    public readonly struct CodeReorderArgs
    {
      public Guid TargetCodeId { get; }
      public int BeforeIndex { get; }
      public int AfterIndex { get; }

      public CodeReorderArgs(Guid id, int beforeIndex, int afterIndex)
      {
        TargetCodeId = id;
        BeforeIndex = beforeIndex;
        AfterIndex = afterIndex;
      }
    }

    CodeReorderArgs? ICommandWithArgs<CodeReorderArgs>.Arguments { get; set; }

    public void Execute(CodeReorderArgs args)
    {
      // The arguments are set only for the duration of base.Execute.
      using (new ArgsProvider<CodeReorderArgs>(this, args))
        base.Execute();
    }

    public override StateScope StateScope { get; protected set; }

    public override Task ExecuteWith(RCE rce)
    {
      if (((ICommandWithArgs<CodeReorderArgs>)this).Arguments is { } args)
      {
        rce.ActiveState.ReorderCode(args.TargetCodeId, args.BeforeIndex, args.AfterIndex);
      }
      return Task.CompletedTask;
    }
  }
}
