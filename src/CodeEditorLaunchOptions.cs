using Eto.Drawing;

using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor
{
    /// <summary>
    /// How a host opens the editor. Unset (null) values leave the choice to the editor's stored
    /// options.
    /// </summary>
    public sealed class CodeEditorLaunchOptions
    {
        /// <summary>
        /// The editor's identity; its workspace is kept under it between sessions.
        /// </summary>
        public Guid Id { get; set; } = new Guid("6f3c2a4e-1b7d-4c59-9a0e-2d8b5f7c3e11");

        public string Title { get; set; }

        /// <summary>
        /// An embedded editor lives in a host window: it starts with an empty workspace and has no
        /// explorer.
        /// </summary>
        public bool Embedded { get; set; }

        /// <summary>
        /// The languages the editor waits for before it opens its workspace.
        /// </summary>
        public LanguageSpec LanguageSpec { get; set; } = LanguageSpec.Any;

        public Size? StartSize { get; set; }
        public Size? MinimumSize { get; set; }
        public Point? StartLocation { get; set; }
        public bool? CenterOnParent { get; set; }

        public bool? ShowBrowser { get; set; }
        public bool? ShowConsole { get; set; }
        public bool? ShowDashboard { get; set; }
        public bool? CompactDashboard { get; set; }
        public bool? CompactTabs { get; set; }
        public bool? CompactBrowser { get; set; }
        public bool? CompactTerminal { get; set; }

        public bool? AutoOpenExternEditors { get; set; }
        public bool? CaptureOutputLineByLine { get; set; }
        public bool MinimizeOnExecute { get; set; }
        public bool RecordUndoOnExecute { get; set; }
        public bool SaveonExecute { get; set; }

        public bool ShowSave { get; set; } = true;
        public bool ShowSaveAs { get; set; } = true;
        public bool ShowSaveAll { get; set; } = true;

        public IEnumerable<BrowserFilter> BrowserFilters { get; set; }

        /// <summary>
        /// The storage site that opens and saves codes; unset, the editor asks among the sites.
        /// </summary>
        public IStorageSite StorageSite { get; set; }

        /// <summary>
        /// The host application, which projects are built and published for.
        /// </summary>
        public HostIdentity EditorHost { get; set; } = new HostIdentity("host", new Version(1, 0));

        /// <summary>
        /// Prefix of the names of the editor's execution contexts.
        /// </summary>
        public string EditorContextName { get; set; } = "Code Editor";

        /// <summary>
        /// The platform whose debug controls the editor uses.
        /// </summary>
        public PlatformSpec DebugControlsPlatform { get; set; } = PlatformSpec.Any;

        /// <summary>
        /// Editors of one run group tell each other when one of them runs a code.
        /// </summary>
        public Guid RunGroup { get; set; }
    }
}
