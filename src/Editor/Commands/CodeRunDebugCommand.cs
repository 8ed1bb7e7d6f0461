/*
 * Debugs the active script through a debug context. It follows the same restore, bound-command and
 * sync/async branching as running, but calls DebugCode or DebugCodeAsync. Errors are logged and
 * reported as debugging failures. Its enabled state also depends on whether the active code
 * supports debugging.
 */
using System;
using System.Threading.Tasks;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.debugCode", Eto.Forms.Keys.Shift | Eto.Forms.Keys.R, forceId: false, namespacePrefix: true)]
    sealed class CodeRunDebugCommand : WithCodeExecutableCommand
    {
        /// <summary>
        /// Localized once per instance so UpdateState can swap between the plain and async labels
        /// without looking them up again.
        /// </summary>
        readonly string _title = Localization.LocalizeString("Debug", 27);
        readonly string _description = Localization.LocalizeString("Debug active script", 28);
        readonly string _titleAsync = Localization.LocalizeString("Debug (Async)", 29);
        readonly string _descriptionAsync = Localization.LocalizeString("Debug Active Script Asynchronously", 30);

        /// <summary>
        /// Breakpoint changes are added to the scope alongside editor and script text changes.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeTextChange | StateScope.CodeDebuggerBreakpointsChange;

        public CodeRunDebugCommand()
        {
            Title = _title;
            Description = _description;
            HandlesBoundCommand = true;
        }

        /// <inheritdoc/>
        public override async Task ExecuteWith(RCE rce)
        {
            // Only the active script is debugged; there is no argument to pick another, and with
            // no active script nothing happens.
            var stateCode = rce.ActiveState.ActiveCode;
            if (stateCode is null)
                return;

            try
            {
                using (var ctx = DebugStateCodeContext.CreateContext(rce, stateCode))
                {
                    if (false == await ctx.RestoreCodeAsync(HasBoundCommand))
                        return;

                    if (HasBoundCommand)
                    {
                        try
                        {
                            // When a bound command exists it replaces direct debugging; its errors
                            // return early with their own message.
                            await BoundCommand.ExecuteWithArgs(rce, new CommandArgs());
                            return;
                        }
                        catch (Exception ex)
                        {

                            Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error debugging code on bound command | {ex}");
                            rce.NotifyError(Localization.LocalizeString("Error debugging script", 301));
                            return;
                        }
                    }

                    if (ctx.IsAsync)
                    {
                        await ctx.DebugCodeAsync();
                        return;
                    }

                    ctx.DebugCode();
                }
            }
            catch (Exception ex)
            {
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error debugging code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error debugging script", 300));
            }
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                // Disables the command when the code cannot be debugged, but never re-enables what
                // the base left disabled.
                Enabled = Enabled && code.CanDebug;

                // An async exec spec in the script text switches to the async icon, title and
                // description.
                if (code.Text.GetExecSpecs().GetAsyncOrDefault())
                {
                    IconId = "editor.debugCodeAsync";
                    Title = _titleAsync;
                    Description = _descriptionAsync;
                }
                else
                {
                    IconId = "editor.debugCode";
                    Title = _title;
                    Description = _description;
                }
            }
        }
    }
}
