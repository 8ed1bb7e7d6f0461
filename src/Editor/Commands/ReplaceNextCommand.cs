/*
 * Replaces a single search match in the active code and records an undoable action. If a match is
 * selected in the search tray, that match's position is replaced. Otherwise the first match found
 * by the criteria is replaced. Undo restores the full text snapshot, and redo repeats the
 * replacement at the recorded match position.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels.Browsers;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.replaceNext", Eto.Forms.Keys.None, true, true)]
    internal sealed class ReplaceNextCommand : WithCodeCommand
    {
        private static readonly string s_name = Localization.LocalizeString("Replace Next", 656);

        private sealed class Action : CodeCommandAction
        {
            private readonly string _undoText;
            /// <summary>
            /// This is the match reported by the original replacement. Redo uses its position so
            /// the same spot is replaced again.
            /// </summary>
            private readonly TextSearchMatch _redoMatch;
            private readonly TextSearchReplaceCriteria _redoCriteria;

            public Action(ICode code, string before, TextSearchMatch match, TextSearchReplaceCriteria criteria)
                : base(s_name, code.Id)
            {
                _undoText = before;
                _redoMatch = match;
                _redoCriteria = criteria;
            }

            public override Task Redo(RCE rce)
            {
                var code = rce.ActiveState.FindCode(CodeId)?.Code;
                if (code is not null)
                {
                    code.Text.ReplaceFirst(_redoMatch.Position, _redoCriteria);
                }

                return Task.CompletedTask;
            }

            public override Task Undo(RCE rce)
            {
                var code = rce.ActiveState.FindCode(CodeId)?.Code;
                if (code is not null)
                {
                    code.Text.Set(_undoText);
                }

                return Task.CompletedTask;
            }
        }

        public ReplaceNextCommand()
        {
            Title = Localization.LocalizeString("Replace Next", 509);
            Description = Localization.LocalizeString("Replace next occurrence of matched terms with given text", 355);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var code = rce.ActiveState.ActiveCode.Code;
            var criteria = rce.ActiveState.ActiveSearchCriteria.ToSearchReplaceCriteria();
            var replaced = default(bool);
            var match = default(TextSearchMatch);
            // Whole-text snapshot taken before the edit, used by Undo.
            var before = (string)code.Text;
            rce.Browser.Search.FastRefreshNext = true;
            // A selected tray match pins the replacement to that position. Without one,
            // ReplaceFirst searches by criteria alone, and either way it reports the match it
            // used.
            if (rce.Browser.Search.SelectedItem is SearchTray.SearchMatchItem item)
                replaced = code.Text.ReplaceFirst(item.Match.Position, criteria, out match);
            else
                replaced = code.Text.ReplaceFirst(criteria, out match);

            // Nothing is pushed when no match was replaced, so a failed attempt leaves the undo
            // history unchanged.
            if (replaced)
            {
                rce.Actions.Push(new Action(code, before, match, criteria));
            }
            return Task.CompletedTask;
        }
    }
}
