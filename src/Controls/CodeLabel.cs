/*
 * Shows a script's language icon beside its title in one horizontal row. Setting LanguageSpec,
 * calling UpdateFrom, or a theme change through UpdateTheme all end in UpdateLanguageIcon, which
 * looks the icon up in the active theme and places it in the left-hand panel.
 */
namespace RhinoCodeEditor.Controls
{
    using System;
    using Eto.Drawing;
    using Eto.Forms;
    using Rhino;
    using Rhino.Runtime.Code;
    using Rhino.Runtime.Code.Definitions;
    using Rhino.Runtime.Code.Languages;
    using RhinoCodeEditor.Themes;

    internal class CodeLabel : BaseStackLayout
    {
        private readonly Panel _codeLanguage;
        private readonly Label _codeTitle;

        private LanguageSpec _langSpec;


        public String Title
        {
            get => _codeTitle.Text;
            // A null title is stored as an empty string, so the getter never returns null.
            set => _codeTitle.Text = value ?? String.Empty;
        }

        public LanguageSpec LanguageSpec
        {
            get => _langSpec;
            set
            {
                _langSpec = value;
                UpdateLanguageIcon();
            }
        }

        public Int32 Spacing
        {
            get => _codeLanguage.Padding.Right;
            // Spacing is the icon panel's right padding; setting it replaces the whole padding, so
            // any left, top or bottom padding goes back to zero.
            set => _codeLanguage.Padding = new(0, 0, value, 0);
        }


        public CodeLabel() : base()
        {
            _codeLanguage = new()
            { };

            _codeTitle = new()
            {
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Font = SystemFonts.Default(),
            };

            // Any means no particular language, so the label starts with an empty icon panel.
            _langSpec = LanguageSpec.Any;

            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Center;
            AlignLabels = true;

            Items.Add(_codeLanguage);
            Items.Add(_codeTitle);
        }

        public void UpdateFrom(Code code)
        {
            Title = code.Title;
            LanguageSpec = code.Language.Id;
        }

        public override void UpdateTheme()
        {
            base.UpdateTheme();

            UpdateLanguageIcon();
        }


        private void UpdateLanguageIcon()
        {
            var theme = ThemeRegistry.ActiveTheme;

            // When the theme has no icon for a specific language, the panel keeps whatever it
            // showed before.
            if (_langSpec == LanguageSpec.Any)
            {
                _codeLanguage.Content = null;
            }
            else if (theme.TryGetIcon(_langSpec, 
                out Icon icon,
                IconStyle.Default,
                IconSize.Compact))
            {
                _codeLanguage.Content = icon;
            }
        }
    }
}
