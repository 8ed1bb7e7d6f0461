/*
 * Wraps the shared prompt in editor variants for choosing a command, picking a value or entering a
 * value, and each variant applies the current theme when constructed.
 */
using System.Collections.Generic;
using System.Linq;
using RhinoCodeEditor.Dialogs;

namespace RhinoCodeEditor.Editor.Dialogs
{
  #region Prompts

  internal class EditorCommandPrompt<TCommand> : Prompt
    where TCommand : Commands.BaseCommand
  {
    /// <summary>
    /// Lists every active command of type TCommand, sorted by menu text; the public constructor
    /// keeps the caller's order instead. Both constructors hide disabled items.
    /// </summary>
    protected EditorCommandPrompt(RCE rce)
      : base(
          rce,
          from c in rce.ActiveCommands.QueryActive<TCommand>().OrderBy(c => c.MenuText)
          select c.CreatePromptItem())
    {
      m_itemList.HideDisabledItems = true;
      UpdateStyle(rce);
    }

    public EditorCommandPrompt(RCE rce, IEnumerable<TCommand> commands)
      : base(rce, from c in commands select c.CreatePromptItem())
    {
      m_itemList.HideDisabledItems = true;
      UpdateStyle(rce);
    }

    /// <summary>
    /// Restyling only reapplies the base prompt's theme.
    /// </summary>
    private void UpdateStyle(RCE rce)
    {
      UpdateTheme();
    }
  }

  #endregion

  #region Pickers

  internal sealed class EditorValuePickerPrompt<TSelector> : Prompt
    where TSelector : IPromptPickValueSelector
  {
    public EditorValuePickerPrompt(RCE rce, TSelector selector)
      : base(rce, selector)
    {
      UpdateStyle(rce);
    }

    private void UpdateStyle(RCE rce)
    {
      UpdateTheme();
    }
  }

  #endregion

  #region Getters

  internal sealed class EditorValuePrompt<TSelector> : Prompt
    where TSelector : IPromptGetValueSelector
  {
    public EditorValuePrompt(RCE rce, TSelector selector)
      : base(rce, selector)
    {
      UpdateStyle(rce);
    }

    private void UpdateStyle(RCE rce)
    {
      UpdateTheme();
    }
  }

  #endregion
}
