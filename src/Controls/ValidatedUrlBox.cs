using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using System;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents an url editor.
    /// </summary>
    public abstract class ValidatedUrlBox : ValidatedTextBox
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public Uri Url
        {
            get
            {
                // Only absolute URIs are accepted; relative or unparsable text yields
                // StorageExtensions.EmptyUri instead of null.
                if (Uri.TryCreate(Text, UriKind.Absolute, out var uri))
                    return uri;
                return StorageExtensions.EmptyUri;
            }
            set
            {
                // A null value clears the text, which also passes Validate because empty text is
                // allowed.
                Text = value?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Validate the URL.
        /// </summary>
        /// <exception cref="System.Exception">Thrown when the text is not an absolute URL.</exception>
        public override void Validate()
        {
            // Empty text is valid, so an unset URL is never marked as an error.
            if (string.IsNullOrEmpty(Text))
                return;
            if (Uri.TryCreate(Text, UriKind.Absolute, out _))
                return;
            // The thrown message is shown as the Result failure text by
            // ValidatedTextBox.ValidateInput.
            throw new Exception(Localization.LocalizeString("Invalid URL format", 44));
        }
    }
}
