/*
 * Dialog that asks for a script file name, an extension and optionally a template, then fills its
 * Script property with the resulting title, template text and a URI under a base location. Each of
 * three public constructors fixes the base URI in its own way: from an existing code's parent,
 * from a library path, or from a library plus a code. Each chains to a private constructor that
 * builds the controls and fills the extension list from the language's storage filters. Typing in
 * the name box keeps the extension dropdown in step with any extension already typed. Submit turns
 * the text into a title and an optional subfolder resolved against the base URI, then hands off to
 * the base dialog, after which callers read Script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class EditScriptDialog : BaseRCEDialog
    {
        /// <summary>
        /// Tooltip used when relative paths are off; the one below is used when they are on, which
        /// is the starting state.
        /// </summary>
        static readonly string _pathTooltip =
            Localization.LocalizeString("Enter script name", 554);

        static readonly string _pathTooltipWithPath =
            Localization.LocalizeString("Enter script name (can include relative path e.g. utils/math.py)", 555);

        /// <summary>
        /// First dropdown entry, keyed by its id; it is not in _templates, which Submit searches by
        /// title, so choosing it normally leaves the script text empty.
        /// </summary>
        static readonly Template _emptyTemplate =
            new TemplateScript(LanguageSpec.Any, Localization.LocalizeString("Empty", 556), string.Empty);

        /// <summary>
        /// Result object read by callers after submit; the dialog writes Title, Text and Uri into
        /// it, and CreateCode turns it into a code object of the chosen language.
        /// </summary>
        public class ScriptData : Template
        {
            /// <summary>
            /// Creates the code through the language, passing the storage reached through Uri when
            /// one is set so the code is tied to that location; title and text are copied only when
            /// present, otherwise whatever the language created stays.
            /// </summary>
            public override Code CreateCode()
            {
                Code code;
                if (this.HasUri())
                {
                    IStorage storage = Uri.GetStorage();
                    code = Language.CreateCode(Id, storage);
                }
                else
                {
                    code = Language.CreateCode(Id);
                }

                if (this.HasTitle())
                    code.Title = Title;

                if (this.HasText())
                    code.Text.Set(Text);

                return code;
            }

            public ILanguage Language { get; }

            public LanguageSpec LanguageSpec => Language.Id;

            /// <summary>
            /// Re-declared with new so the dialog can assign these values through ScriptData; get
            /// and set go straight to the Template members.
            /// </summary>
            public new string Title
            {
                get => base.Title;
                set => base.Title = value;
            }

            public new string Text
            {
                get => base.Text;
                set => base.Text = value;
            }

            public new Uri Uri
            {
                get => base.Uri;
                set => base.Uri = value;
            }

            public ScriptData(ILanguage language)
            {
                Language = language;
            }
        }

        readonly Label _fileLabel;
        readonly DropDown _fileExtSelector;
        readonly TextBox _filePathBox;
        readonly DropDown _templatesSelector;
        readonly Label _templatesLabel;
        readonly Button _okButton;

        /// <summary>
        /// Dot-prefixed first extension of the language's first extension filter; stays null when
        /// the language has no such filter.
        /// </summary>
        readonly string _defaultFileExt;

        readonly IEnumerable<Template> _templates;

        /// <summary>
        /// Folder that Submit resolves the new script's URI against; each public constructor sets
        /// it.
        /// </summary>
        readonly Uri _baseUri;

        bool _allowRelativePath;

        /// <summary>
        /// Switches between the two tooltips; Submit reads it to decide whether folder parts in the
        /// typed name become a subfolder or are dropped.
        /// </summary>
        public bool AllowRelativePath
        {
            get => _allowRelativePath;
            set
            {
                _allowRelativePath = value;
                _filePathBox.ToolTip = value ? _pathTooltipWithPath : _pathTooltip;
            }
        }

        /// <summary>
        /// Shared constructor: builds the controls, the extension list and the layout, and creates
        /// an empty ScriptData for the language; the public constructors chain here and then set
        /// the base URI and load existing values.
        /// </summary>
        EditScriptDialog(RCE rce, ILanguage lang, IEnumerable<Template> templates)
            : base(rce)
        {
            _fileLabel = new Label
            {
                Text = Localization.LocalizeString("File Name:", 557),
                Style = "dialogs.leftLabel"
            };

            _fileExtSelector = new DropDown();

            _filePathBox = new TextBox
            {
                Text = Code.DefaultTitle,
                ToolTip = _pathTooltipWithPath
            };

            _templatesSelector = new DropDown();
            _templatesLabel = new Label
            {
                Text = Localization.LocalizeString("Select Template:", 558),
                Style = "dialogs.leftLabel"
            };

            _okButton = new Button
            {
                Text = Localization.LocalizeString("Ok", 559),
                Height = 25
            };

            // Set on the field, not the property, because the tooltip given in the initializer
            // above already matches the true setting.
            _allowRelativePath = true;

            MinimumSize = new Size(350, 100);
            // Height -1 leaves the height to the content, while the width starts at the minimum.
            Size = new Size(350, -1);

            // Every extension of every extension filter becomes a dropdown entry, lowercased and
            // prefixed with a dot, so a filter listing PY gives the key and text ".py".
            var fileFilters = lang.StorageFilters.OfType<IStorageExtensionFilter>();
            var fileFilter = fileFilters.FirstOrDefault();

            if (fileFilter is object)
            {
                _defaultFileExt = "." + fileFilter.Extensions.First();

                foreach (var filter in fileFilters)
                {
                    var exts = filter
                        .Extensions
                        .Select(e => "." + e.ToLower());

                    foreach (var ext in exts)
                    {
                        //add the extension to the dropdown
                        _fileExtSelector.Items.Add(ext, ext);
                    }

                    // Runs once per filter but selects the same default extension each time.
                    _fileExtSelector.SelectedKey = _defaultFileExt;
                }
            }

            // A null templates argument is treated as an empty list, which picks the layout
            // without template rows below.
            _templates = templates ?? Array.Empty<Template>();

            // add empty template first
            _templatesSelector.Items.Add(_emptyTemplate.Title, _emptyTemplate.Id.ToString());

            foreach (var template in _templates)
                _templatesSelector.Items.Add(template.Title, template.Title);

            _templatesSelector.SelectedIndex = 0;

            // The two layouts differ only in the template label and dropdown; the null row is
            // empty space between the fields and the Ok button.
            if (_templates.Any())
            {
                Content = new TableLayout
                {
                    Style = "dialogs.tableContent",
                    Rows =
                    {
                        _fileLabel,
                        new TableLayout
                        {
                            Style = "dialogs.tableLayout",
                            Rows =
                            {
                                new TableRow
                                {
                                    Cells =
                                    {
                                        new TableCell
                                        {
                                            ScaleWidth = true,
                                            Control = _filePathBox
                                        },
                                        _fileExtSelector // no label
                                    }
                                }
                            }
                        },
                        _templatesLabel,
                        _templatesSelector,
                        null,
                        _okButton
                    }
                };
            }
            else
            {
                Content = new TableLayout
                {
                    Style = "dialogs.tableContent",
                    Rows =
                    {
                        _fileLabel,
                        new TableLayout
                        {
                            Style = "dialogs.tableLayout",
                            Rows =
                            {
                                new TableRow
                                {
                                    Cells =
                                    {
                                        new TableCell
                                        {
                                            ScaleWidth = true,
                                            Control = _filePathBox
                                        },
                                        _fileExtSelector // no label
                                    }
                                }
                            }
                        },
                        null,
                        _okButton
                    }
                };
            }

            _filePathBox.Focus();

            // events
            _okButton.Click += OnOkClicked;
            // Keeps the Ok button and the extension dropdown in step with each edit of the name
            // box.
            _filePathBox.TextChanged += OnTitleChanged;

            DefaultButton = _okButton;

            Script = new ScriptData(lang);
        }

        public ScriptData Script { get; }

        /// <summary>
        /// Edits an existing code: its URI must be present and absolute, otherwise
        /// ArgumentException is thrown; the code's parent folder becomes the base URI and is shown
        /// in the label.
        /// </summary>
        public EditScriptDialog(
            RCE rce,
            ILanguage lang,
            ICode code,
            IEnumerable<Template> templates = null
        )
            : this(rce, lang, templates)
        {
            if (code.Uri is null)
                throw new ArgumentException("code must have a uri");

            if (!code.Uri.IsAbsoluteUri)
                throw new ArgumentException("code must have an absolute uri");

            _baseUri = code.Uri.GetParentUri();

            UpdateFileNameHeader(_baseUri);

            _filePathBox.Text = code.Title;

            Script.Title = code.Title;
            Script.Text = code.Text;
            Script.Uri = code.Uri;
        }

        /// <summary>
        /// Creates a script inside a library folder; the root folder adds nothing to the label, and
        /// a relative folder URI is resolved against the library base.
        /// </summary>
        public EditScriptDialog(
            RCE rce,
            ILanguage lang,
            ILibrary library,
            ILibraryPath path,
            IEnumerable<Template> templates = null
        )
            : this(rce, lang, templates)
        {
            if (!path.IsRoot)
                UpdateFileNameHeader(path.Uri);

            if (path.Uri.IsAbsoluteUri)
                _baseUri = path.Uri; //allow absolute, shouldn't happen in UI
            else
                _baseUri = new Uri(library.Base, path.Uri);
        }

        /// <summary>
        /// Edits a code in a library; the label shows the code's folder relative to the library
        /// base and is left unchanged when that relative folder is the empty URI.
        /// </summary>
        public EditScriptDialog(
            RCE rce,
            ILanguage lang,
            ILibrary library,
            ICode code,
            IEnumerable<Template> templates = null
        )
            : this(rce, lang, templates)
        {
            // Code without a uri uses the library base as _baseUri.
            if (code.HasUri())
            {
                var parentUri = code.Uri.GetParentUri();
                var relativeUri = parentUri;
                // A parent URI that is already relative is taken as relative to the library and
                // shown as it is.
                if (relativeUri.IsAbsoluteUri)
                    relativeUri = library.Base.GetRelativeUri(parentUri);

                if (relativeUri != StorageExtensions.EmptyUri)
                    UpdateFileNameHeader(relativeUri);

                _baseUri = parentUri;
            }
            else
            {
                _baseUri = library.Base;
            }

            _filePathBox.Text = code.Title;

            Script.Title = code.Title;
            Script.Text = code.Text;
            Script.Uri = code.Uri;
        }

        protected override void Submit()
        {
            var text = _filePathBox.Text;

            var title = Code.DefaultTitle;
            var templateText = string.Empty;
            var uri = _baseUri;

            if (!string.IsNullOrWhiteSpace(text))
            {
                if (AllowRelativePath)
                {
                    var relativePath = text.ToRelativePath();

                    if (!string.IsNullOrWhiteSpace(relativePath))
                    {
                        title = EnsureExtension(Path.GetFileName(relativePath));
                        var dirPath = Path.GetDirectoryName(relativePath);
                        if (!string.IsNullOrWhiteSpace(dirPath))
                            uri = new Uri(_baseUri, dirPath.ToDirectoryPath());
                    }
                }
                else
                {
                    title = EnsureExtension(Path.GetFileName(text));
                }
            }

            // Templates are matched by title, the key used for every entry except the empty one.
            var template = _templates.FirstOrDefault(t => t.Title == _templatesSelector.SelectedKey);
            if (template is object)
                templateText = template.Text;

            //save the values
            Script.Title = title;
            Script.Text = templateText;
            // The title is resolved against the folder URI, so the file name becomes the last
            // segment of the script's URI.
            Script.Uri = new Uri(uri, Script.Title);

            base.Submit();
        }

        /// <summary>
        /// Inserts the location before the label's colon, turning "File Name:" into "File Name
        /// (scripts/utils):"; escaped characters such as %20 are shown decoded.
        /// </summary>
        void UpdateFileNameHeader(Uri uri)
        {
            var uriText = Uri.UnescapeDataString(uri.ToString());
            _fileLabel.Text = _fileLabel.Text.Replace(":", $" ({uriText}):");
        }

        void OnOkClicked(object sender, EventArgs e)
        {
            Submit();
        }

        /// <summary>
        /// Disables Ok while the box is empty. If the lowercased text ends with a known extension,
        /// for example "Math.PY" ending with ".py", that extension is selected and locked;
        /// otherwise the dropdown is unlocked and keeps its last choice.
        /// </summary>
        void OnTitleChanged(object sender, EventArgs e)
        {
            var path = _filePathBox.Text.ToLower();

            _okButton.Enabled = !string.IsNullOrEmpty(_filePathBox.Text);

            foreach (var key in _fileExtSelector.Items.Select(i => i.Key))
            {
                if (path.EndsWith(key))
                {
                    _fileExtSelector.SelectedKey = key;
                    _fileExtSelector.Enabled = false;
                    return;
                }
            }

            _fileExtSelector.Enabled = true;
        }

        /// <summary>
        /// Appends the selected extension unless the name already ends with it, ignoring case:
        /// "math" becomes "math.py" and "Math.PY" stays. With no extension selected the name is
        /// returned unchanged.
        /// </summary>
        string EnsureExtension(string path)
        {
            var ext = _fileExtSelector.SelectedKey;
            if (ext != null)
            {
                if (!path.ToLower().EndsWith(ext))
                    return path + ext;
                return path;
            }
            return path;
        }
    }
}
