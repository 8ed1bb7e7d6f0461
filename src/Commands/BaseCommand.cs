/*
 * Base for editor commands built on Eto's Command. The constructor reads CommandIdAttribute and
 * DeactivatedCommandAttribute from the concrete type. Its properties shadow or override Eto's ID,
 * MenuText, ToolTip and Enabled, so that each change raises PropertyChanged for bound controls.
 * The Create methods wrap the command in the editor's own menu, tool, button and prompt item
 * types.
 */
using Eto.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Dialogs;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Menus;

namespace RhinoCodeEditor.Commands;

internal abstract class BaseCommand : Command, ICommand, INotifyPropertyChanged
{
    private bool _highlighted;
    private bool _isLocked;
    private string _iconId = string.Empty;
    private string _group = string.Empty;
    
    public bool IsPublicCommand { get; protected set; } = true;

    public BaseCommand()
    {
        // Seeds IconId from the ID the base command already holds, so a class without
        // CommandIdAttribute still has an icon id.
        IconId = ID;

        // Passing false for inherit means only an attribute declared on the concrete class counts.
        // A subclass of an attributed command does not pick up its parent's id or shortcut.
        if (GetType().GetCustomAttributes(typeof(CommandIdAttribute), false).FirstOrDefault() is CommandIdAttribute attr)
        {
            ID = attr.ID;
            // Set explicitly because IconId was already seeded above, and the ID setter only fills
            // IconId while it is empty.
            IconId = ID;
            Shortcut = attr.Shortcut;
            IsPublicCommand = attr.IsPublicCommand;
        }

        if (GetType().GetCustomAttributes(typeof(DeactivatedCommandAttribute), false).FirstOrDefault() is DeactivatedCommandAttribute)
        {
            IsLocked = true;
        }
    }

    public new string ID
    {
        get => base.ID;
        set
        {
            base.ID = value;

            // set the icon id to the base id
            // in case it hasn't been set yet
            if (string.IsNullOrEmpty(IconId))
                IconId = value;
        }
    }

    public string IconId
    {
        get => _iconId;
        set
        {
            _iconId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Title and Description are stored in Eto's MenuText and ToolTip, so anything built from the
    /// base Command shows them. These members only add the change notification.
    /// </summary>
    public new string Title
    {
        get => base.MenuText;
        set
        {
            base.MenuText = value;
            OnPropertyChanged();
        }
    }

    public new string Description
    {
        get => base.ToolTip;
        set
        {
            base.ToolTip = value;
            OnPropertyChanged();
        }
    }

    public string Group
    {
        get => _group;
        set
        {
            _group = value;
            OnPropertyChanged();
        }
    }

    public bool Highlighted
    {
        get => _highlighted;
        set
        {
            _highlighted = value;
            OnPropertyChanged();
        }
    }

    public override MenuItem CreateMenuItem()
    {
        return new CommandMenuItem(this);
    }

    public override ToolItem CreateToolItem()
    {
        return new CommandToolItem(this);
    }

    public virtual CommandButton CreateButton(bool compact = false)
    {
        return new CommandButton(this, compact);
    }

    public virtual CommandPromptItem CreatePromptItem()
    {
        return new CommandPromptItem(this);
    }

    /// <summary>
    /// IsLocked drives Enabled directly. Setting IsLocked to false re-enables the command even if
    /// Enabled had been turned off on its own. The notification comes from the Enabled setter,
    /// under the name "Enabled".
    /// </summary>
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            Enabled = !_isLocked;
        }
    }

    public override bool Enabled
    {
        get => base.Enabled;
        set
        {
            base.Enabled = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the Title setter raises "Title"
    /// without passing it.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? memberName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
