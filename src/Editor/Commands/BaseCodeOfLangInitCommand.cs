/*
 * Base for commands bound to one language spec. Each instance is enabled on construction and keeps
 * the spec. QueryLanguage resolves the newest registered language that matches the spec. Option
 * and state updates do nothing.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
namespace RhinoCodeEditor.Editor.Commands
{
	abstract class BaseCodeOfLangInitCommand : BaseCommand
	{
		public override OptionsScope OptionsScope { get; protected set; }

		public override StateScope StateScope { get; protected set; }

		public LanguageSpec LanguageSpec { get; }

		public BaseCodeOfLangInitCommand(LanguageSpec langSpec)
		{
			Enabled = true;
			LanguageSpec = langSpec;
		}

		public ILanguage QueryLanguage()
		{
			return RhinoCode.Languages.QueryLatest(LanguageSpec);
		}

		public override void UpdateOptions(RCE rce)
		{
		}

		public override void UpdateState(RCE rce)
		{
		}
	}
}
