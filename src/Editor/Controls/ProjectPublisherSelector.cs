/*
 * Lets the user pick the project author from the publishers known to RCE. PublisherSelectorItem
 * wraps each publisher as a list entry keyed by email. ProjectPublisherSelector rebuilds its items
 * from RCE.Publishers, restores a selection by equality and opens an editing dialog on request.
 * When no publishers exist, a disabled "No Author" placeholder is shown, and Validate treats it as
 * a missing author.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Themes;

using System;
using System.Linq;

namespace RhinoCodeEditor.Editor.Controls;

sealed class PublisherSelectorItem : ListItem
{
    public PublisherIdentity Publisher { get; }

    // To be used on discarded Publisher select
    public static PublisherSelectorItem Empty { get; } = new(PublisherIdentity.Empty)
    {
        Key = string.Empty,
        Text = "No Author",
    };

    /// <summary>
    /// Text is "Name (email)" when the publisher has a name and "(email)" otherwise; the empty
    /// publisher shows "No Author".
    /// </summary>
    public PublisherSelectorItem(PublisherIdentity publisher)
    {
        Key = publisher.Email;
        if (publisher == PublisherIdentity.Empty)
        {
            Text = "No Author".Localize();
        }
        else
            Text = publisher.HasName
                ? string.Format("{0} ({1})".Localize(), publisher.Name, publisher.Email)
                : string.Format("({0})".Localize(), publisher.Email);
        Publisher = publisher;
    }
}

sealed class ProjectPublisherSelector : ProjectDropDown
{
    /// <summary>
    /// Falls back to PublisherIdentity.Empty when nothing is selected or the selected value is not
    /// a publisher item.
    /// </summary>
    public PublisherIdentity SelectedPublisher => (SelectedValue as PublisherSelectorItem)?.Publisher ?? PublisherIdentity.Empty;

    public ProjectPublisherSelector(RCE rce, IProject project) : base(rce, project)
    {
        Style = "dialogs.dropDown";
        // Refresh runs first so the item list exists for the lookup below; if the project's
        // publisher is invalid or not listed, the first item is selected.
        Refresh();

        // First, check project identity is valid.
        if (m_project.Identity.Publisher.IsValid)
        {
            if (Items.FirstOrDefault(i => ((PublisherSelectorItem)i).Publisher == m_project.Identity.Publisher) is PublisherSelectorItem willSelect)
            {
                SelectedValue = willSelect;
                return;
            }
        }

        SelectedIndex = 0;
    }

    public void Edit()
    {
        // Modal dialog
        var dlg = new PublishersEditDialog(m_rce)
        {
            Owner = ParentWindow,
            SelectedPublisher = SelectedPublisher,
        };
        dlg.ShowModal();

        Refresh(dlg.SelectedPublisher);
        ValidateInput(); // Keep this after Refresh()
    }

    public override void UpdateProject()
    {
        m_project.Identity.Publisher = SelectedPublisher;
    }

    protected override void Validate()
    {
        // Fails when the list is empty or holds the empty publisher, which is what Refresh inserts
        // when RCE has no publishers.
        if (!Items.Any()
            || Items.OfType<PublisherSelectorItem>().Any(i => i.Publisher == PublisherIdentity.Empty))
        { throw new Exception("Author is required".Localize()); }
    }

    private void Refresh(PublisherIdentity? selected = default)
    {
        // With no argument the current selection survives the rebuild, matched by equality because
        // the new items are fresh objects.
        selected ??= SelectedPublisher;

        Items.Clear();
        Items.AddRange(RCE.Publishers.Select(p => new PublisherSelectorItem(p)));
        Enabled = true;

        if (!Items.Any())
        {
            Enabled = false;
            Items.Add(PublisherSelectorItem.Empty);
        }

        if (selected.IsValid)
        {
            if (Items.FirstOrDefault(i => ((PublisherSelectorItem)i).Publisher == selected) is PublisherSelectorItem willSelect)
            {
                SelectedValue = willSelect;
                return;
            }
        }

        SelectedIndex = 0;
    }
}
