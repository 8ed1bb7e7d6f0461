/*
 * Replaces every search match, either in the active code only or in every open code, depending on
 * the active search criteria. Each code whose text changed gets its own undo entry. Undo restores
 * a full-text snapshot, and redo re-runs the same replace criteria. All edits happen inside one
 * batch change on the active state.
 */
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.replaceAll", Eto.Forms.Keys.None, true, true)]
    internal sealed class ReplaceAllCommand : WithCodeCommand
    {
        /// <summary>
        /// Label shared by every undo entry this command pushes.
        /// </summary>
        private static readonly string s_name = Localization.LocalizeString("Replace All", 655);

        /// <summary>
        /// Undo writes back the whole text captured before the replace. Redo applies the criteria
        /// again to whatever text is current at that moment, instead of replaying fixed edits.
        /// </summary>
        private sealed class Action : CodeCommandAction
        {
            private readonly string _undoText;
            private readonly TextSearchReplaceCriteria _redoCriteria;

            public Action(ICode code, string before, TextSearchReplaceCriteria criteria)
                : base(s_name, code.Id)
            {
                _undoText = before;
                _redoCriteria = criteria;
            }

            public override Task Redo(RCE rce)
            {
                var code = rce.ActiveState.FindCode(CodeId)?.Code;
                if (code is not null)
                {
                    code.Text.ReplaceAny(_redoCriteria, out _);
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

        public ReplaceAllCommand()
        {
            Title = Localization.LocalizeString("Replace All", 166);
            Description = Localization.LocalizeString("Replace all matched terms with given text", 167);
        }

        public override Task ExecuteWith(RCE rce)
        {
            System.Collections.Generic.IEnumerable<Code> codes;

            // In active-only mode just the active code is touched. Otherwise every open code's
            // underlying Code is searched.
            if (rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly)
            {
                codes = new[] { rce.ActiveState.ActiveCode.Code };
            }
            else
            {
                codes = rce.ActiveState.Codes.Select(sc => sc.Code);
            }

            var criteria = rce.ActiveState.ActiveSearchCriteria.ToSearchReplaceCriteria();
            // The batch is disposed when the method returns, which is after the loop has processed
            // every code.
            using var batch = rce.ActiveState.BatchChange();
            rce.Browser.Search.FastRefreshNext = true;
            foreach (var code in codes)
            {
                // The snapshot is taken before ReplaceAny mutates the text, so undo can restore it
                // exactly.
                var before = (string)code.Text;
                // A code with no matches gets no undo entry. For example, with three open codes of
                // which two contain the term, two entries are pushed.
                if (code.Text.ReplaceAny(criteria, out _))
                {
                    rce.Actions.Push(new Action(code, before, criteria));
                }
            }
            return Task.CompletedTask;
        }
    }
}
