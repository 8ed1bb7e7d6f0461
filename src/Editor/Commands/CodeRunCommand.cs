/*
 * Runs a script, either from a code object the caller supplies or from the editor's active or
 * ID-selected script. Both paths create an execution context and ask it to restore the code first,
 * stopping if that returns false. They then run synchronously or awaitably depending on the
 * context's IsAsync flag. When the command has a bound command, restoring is followed by executing
 * that bound command instead of running the code. Exceptions are logged and shown as an error
 * notification rather than propagated.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.runCode", Eto.Forms.Keys.F5, forceId: false, namespacePrefix: true)]
    sealed class CodeRunCommand : WithCodeExecutableCommand,
        ICommandWithArgs<CodeIdArgs>
    {
        /// <summary>
        /// Converts the ICode with CreateCode and forwards to the overload below.
        /// </summary>
        public static Task RunCode(RCE rce, ICode code) => RunCode(rce, code.CreateCode());

        public static async Task RunCode(RCE rce, Rhino.Runtime.Code.Code code)
        {
            try
            {
                using var ctx = ExecuteCodeContext.CreateContext(rce, code);

                // endRestore: false is passed here, unlike ExecuteWith, which passes
                // HasBoundCommand.
                if (false == await ctx.RestoreCodeAsync(endRestore: false))
                    return;

                if (ctx.IsAsync)
                {
                    await ctx.RunCodeAsync();
                    return;
                }

                ctx.RunCode();
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error executing code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error running script", 294));
            }
        }
        /// <inheritdoc />
        CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

        /// <inheritdoc />
        public void Execute(CodeIdArgs args)
        {
            using var context = new ArgsProvider<CodeIdArgs>(this, args);
            base.Execute();
        }

        /// <summary>
        /// CodeTextChange is included because UpdateState reads the async flag from the script
        /// text.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeTextChange;

        public CodeRunCommand()
        {
            Title = Localization.LocalizeString("Run", 292);
            Description = Localization.LocalizeString("Run active script", 293);
            HandlesBoundCommand = true;
        }

        public override async Task ExecuteWith(RCE rce)
        {
            IStateCode stateCode;

            // CodeIdArgs supplied through ArgsProvider target that script; an ID that is not found
            // yields null and the command does nothing.
            if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args)
                stateCode = rce.ActiveState.FindCode(args.TargetCodeId);
            else
                stateCode = rce.ActiveState.ActiveCode;

            if (stateCode is null)
                return;

            try
            {
                using var ctx = ExecuteStateCodeContext.CreateContext(rce, stateCode);

                if (false == await ctx.RestoreCodeAsync(HasBoundCommand))
                    return;

                if (HasBoundCommand)
                {
                    try
                    {
                        // The bound command gets empty CommandArgs, and its failure is reported
                        // with its own message, so it never falls through to running the code
                        // here.
                        await BoundCommand.ExecuteWithArgs(rce, new CommandArgs());
                        return;
                    }
                    catch (Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error executing code on bound command | {ex}");
                        rce.NotifyError(Localization.LocalizeString("Error running script", 295));
                        return;
                    }
                }

                if (ctx.IsAsync)
                {
                    await ctx.RunCodeAsync();
                    return;
                }

                ctx.RunCode();
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error executing code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error running script", 294));
            }
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            // With no active code, the icon, title and tooltip keep whatever they were last set
            // to.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                if (code.Text.GetExecSpecs().GetAsyncOrDefault())
                {
                    IconId = "editor.runCodeAsync";
                    Title = Localization.LocalizeString("Run (Async)", 296);
                    ToolTip = Localization.LocalizeString("Run active script asynchronously", 297);
                }
                else
                {
                    IconId = "editor.runCode";
                    Title = Localization.LocalizeString("Run", 298);
                    ToolTip = Localization.LocalizeString("Run active script", 299);
                }
            }
        }
    }
}
