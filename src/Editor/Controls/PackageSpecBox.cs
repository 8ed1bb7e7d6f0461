/*
 * Builds the input area for adding packages, where a drop-down picks the package source and a text
 * box takes the package specs. A browse button appears only for DLL references. Changing the
 * source clears the text and retargets the environment the text box validates against, and
 * text-box edits are copied into this layout's Result. Callers read the final specs through
 * QueryPackageSpecs, which parses the text according to the selected source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Controls;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Controls
{
  internal sealed class PackageSpecBox : ValidatedTableLayout
  {
    #region Fields
    private readonly Label _packageSpecsLabel;
    private readonly DropDown _sourceSelector;
    private readonly TableLayout _packageSpecLayout;
    private readonly SpecTextBox _packageSpecsText;
    private readonly Button _dllBrowseButton;

    private readonly ILanguage _language;
    private readonly bool _isRoslyn;
    private readonly IStorageFilter[] _dllSelectFilters;

    public event EventHandler<KeyEventArgs> Escaped;
    public event EventHandler PackageSourceChanged;
    #endregion
    #region Properties

    /// <summary>
    /// The nuget entry counts as an override only for languages other than C# and Visual Basic; for
    /// those two, QueryPackageSpecs sends it to the language's own environment.
    /// </summary>
    public bool IsNuGetSourceOverride
    {
      get => !_isRoslyn && _sourceSelector.SelectedKey == "nuget";
    }

    public bool IsAssemblySource
    {
      get => _sourceSelector.SelectedKey == "assembly";
    }
    #endregion
    #region Constructor

    public PackageSpecBox(ILanguage language)
    {
      _packageSpecsLabel = new Label()
      {
        Style = "dialogs.leftLabel",
        Text = LocalizeString("Specify Package(s)", 510)
      };
      _sourceSelector = new DropDown();
      _sourceSelector.Items.Add(new ListItem()
      {
        Text = NuGetEnvirons.User.Id,
        Key = "nuget",
      });

      _sourceSelector.Items.Add(new ListItem()
      {
        Text = LocalizeString("DLL Reference", 520),
        Key = "assembly",
      });
      _sourceSelector.SelectedIndex = 0;
      _dllBrowseButton = new Button()
      {
        Text = LocalizeString("Browse", 642),
        Style = "dialogs.button",
        Height = 25,
        Visible = false,
      };
      _dllSelectFilters = new IStorageFilter[]
      {
        new StorageExtensionFilter("Assembly File (*.dll)", "dll"),
      };

      _language = language;
      _isRoslyn = LanguageSpec.CSharp.Matches(language.Id)
        || LanguageSpec.VisualBasic.Matches(language.Id);
      // When the language's environment is not NuGet, its entry is inserted first and selected,
      // keyed by the language family. The list then reads language, nuget, assembly; otherwise it
      // reads nuget, assembly.
      if (_language.Environs.GetType() != typeof(NuGetEnvirons))
      {
        _sourceSelector.Items.Insert(0, new ListItem()
        {
          Text = _language.Environs.Id,
          Key = language.Id.Taxon.Family
        });
        _sourceSelector.SelectedIndex = 0;
      }

      // The text box starts on the language environment. The selection handler below is attached
      // after the initial index is set, so it does not run for that first selection.
      _packageSpecsText = new SpecTextBox(language.Environs);

      Style = "dialogs.tableLayout";
      Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow()
          {
            Cells =
            {
              _packageSpecsLabel,
              new Label()
              {
                Text = LocalizeString("Package Source", 532),
                Style = "dialogs.rightLabel",
                Font = SystemFonts.Default()
              },
              _sourceSelector
            }
          }
        }
      });

      _packageSpecLayout = new TableLayout()
      {
        Rows =
        {
          new TableRow()
          {
            Cells =
            {
              new TableCell(){ ScaleWidth = true, Control = _packageSpecsText },
              _dllBrowseButton,
            }
          }
        }
      };

      Rows.Add(_packageSpecLayout);

      _sourceSelector.SelectedKeyChanged += (s, e) =>
      {
        // A 5-pixel horizontal gap separates the text box from the browse button, and only while
        // the button is shown.
        _packageSpecLayout.Spacing = IsAssemblySource
          ? new Size(5, 0) : Size.Empty;
        _packageSpecsText.Text = string.Empty;
        _dllBrowseButton.Visible = IsAssemblySource;

        // A null environment turns off spec validation for DLL paths; otherwise validation uses
        // the same environment QueryPackageSpecs will use.
        if (IsAssemblySource)
          _packageSpecsText.Environs = default;
        else
          _packageSpecsText.Environs = IsNuGetSourceOverride
            ? NuGetEnvirons.User
            : _language.Environs;

        PackageSourceChanged?.Invoke(this, new EventArgs());
      };

      // The inner box's validation result becomes this layout's Result, and OnEdited then notifies
      // this layout's own listeners.
      _packageSpecsText.Edited += e =>
      {
        Result = e.Result;
        OnEdited();
      };

      _packageSpecsText.KeyDown += (s, e) =>
      {
        if (e.Key == Keys.Escape)
          Escaped?.Invoke(this, e);
      };

      _dllBrowseButton.Click += (s, e) =>
      {
        if (RhinoCode.StorageSites.LocalSite<Form>() is {} site)
        {
          try
          {
            // The DLL filter is listed ahead of the platform filters, and the catch-all filter
            // comes last.
            IEnumerable<IStorageFilter> selectFilters = _dllSelectFilters
              .Concat(RhinoCode.Platforms.StorageFilters)
              .Append(StorageExtensionFilter.Any);

            using IStorageSiteContext c = site.Open(
              Rhino.UI.RhinoEtoApp.MainWindow as Eto.Forms.Form, StorageSiteTheme.Empty);

            IStorage result = c.Load(selectFilters,
              LocalizeString("Select Assembly File", 643));

            // A cancelled dialog returns null and leaves the text unchanged; a chosen file's local
            // path replaces the text.
            if (result != null)
              _packageSpecsText.Text = result.Uri.ToPath();
          }
          catch (Exception ex)
          {
            // Failures are logged and reported as a failed Result instead of propagating out of
            // the click handler.
            RhinoCode.Logger.Error(string.Format(LocalizeString(
              "Error opening assembly file | {0}", 644), ex));
            Result = Result.Fail(
              LocalizeString("Error opening file", 645));
            OnEdited();
          }
        }
      };
    }
    #endregion

    /// <summary>
    /// Checks the DLL source first, then a NuGet override, then the language environment. For C#
    /// with nuget selected, the last branch runs.
    /// </summary>
    public IEnumerable<PackageSpec> QueryPackageSpecs()
    {
      string text = _packageSpecsText.Text;

      if (IsAssemblySource)
        return PackageSpecifierByText.QueryAssemblyPathSpecs(text);

      if (IsNuGetSourceOverride)
        return PackageSpecifierByText.QueryNuGetSpecs(text);

      return _language.Environs.QueryPackageSpecs(text);
    }

    /// <summary>
    /// Validation happens in the inner text box, whose results arrive through its Edited event.
    /// </summary>
    public override void Validate() { }

    public override void Focus()
    {
      base.Focus();
      _packageSpecsText.Focus();
    }

    private sealed class SpecTextBox : ValidatedTextBox
    {
      public IEnvirons Environs { get; set; }

      public SpecTextBox(IEnvirons environs)
      {
        Environs = environs;
        Height = 25;
      }

      /// <summary>
      /// Empty text is accepted, and a null environment skips the check. ToArray forces the query
      /// to enumerate fully so parsing runs now; the parsed specs are discarded.
      /// </summary>
      public override void Validate()
      {
        if (string.IsNullOrEmpty(Text)) return;
        Environs?.QueryPackageSpecs(Text).ToArray();
      }
    }
  }
}
