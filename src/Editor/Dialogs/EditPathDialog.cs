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
        /// Empty input leaves Uri unchanged, which may still be null. Otherwise the text is treated
        /// as a directory and resolved against the base Uri, so a relative entry becomes absolute.
        /// </summary>
        protected override void Submit()
        {
            var path = _pathBox.Text;
            if (!string.IsNullOrEmpty(path))
            {
                path = path.ToDirectoryPath();
                Uri = new Uri(_baseUri, path);
            }
            base.Submit();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // OK stays disabled while the text box is empty.
            _okButton.Enabled = !string.IsNullOrEmpty(_pathBox.Text);
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            Submit();
        }
    }
}
