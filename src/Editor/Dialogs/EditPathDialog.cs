/*
 * Dialog that renames a library folder. It asks for a new folder name and turns it into a URI
 * beside the old folder. The caller reads the result from Uri, which keeps the folder's current
 * location until a non-empty name is submitted.
 */
using System;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class EditPathDialog : BaseRCEDialog
    {
        private readonly Label _pathLabel;
        private readonly TextBox _pathBox;
        private readonly Button _okButton;
        private readonly Uri _baseUri;

        public Uri Uri { get; private set; }

        /// <summary>
        /// Edits the name of a folder of the library. The new name is resolved against the
        /// folder's parent, so a renamed folder stays beside the original.
        /// </summary>
        public EditPathDialog(RCE rce, IStorageSiteMutableLibrary library, Rhino.Runtime.Code.ILibraryPath path)
            : base(rce)
        {
            // A relative library path is made absolute against the library base, so the parent and
            // title below come from a full URI.
            var uri = path.Uri.IsAbsoluteUri ? path.Uri : new Uri(library.Base, path.Uri);
            // Kept so that Submit can resolve the typed name against the same parent folder.
            _baseUri = uri.GetParentUri();
            Uri = uri;

            _pathLabel = new Label
            {
                Text = Rhino.UI.Localization.LocalizeString("Folder Name:", 0),
                Style = "dialogs.leftLabel"
            };
            // The box starts with the folder's current title, and the text is set before
            // TextChanged is attached, so the handler first runs on a user edit.
            _pathBox = new TextBox { Text = uri.GetEndpointTitle() };
            _okButton = new Button
            {
                Text = Rhino.UI.Localization.LocalizeString("Ok", 559),
                Height = 25
            };

            MinimumSize = new Eto.Drawing.Size(350, 100);
            // A height of -1 leaves the height to the layout, while the minimum size keeps at
            // least 100.
            Size = new Eto.Drawing.Size(350, -1);

            Content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows = { _pathLabel, _pathBox, null, _okButton }
            };

            _pathBox.TextChanged += OnTextChanged;
            _okButton.Click += OnOkClicked;
            DefaultButton = _okButton;
        }

        /// <summary>
        /// An empty name skips the rebuild, so Uri stays at the folder's original location.
        /// </summary>
        protected override void Submit()
        {
            var path = _pathBox.Text;
            if (!string.IsNullOrEmpty(path))
            {
                // The name goes through ToDirectoryPath before it is resolved against the parent
                // URI.
                path = path.ToDirectoryPath();
                Uri = new Uri(_baseUri, path);
            }
            base.Submit();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // OK is disabled while the box is empty, which keeps a blank rename from being
            // submitted by the button.
            _okButton.Enabled = !string.IsNullOrEmpty(_pathBox.Text);
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            Submit();
        }
    }
}
