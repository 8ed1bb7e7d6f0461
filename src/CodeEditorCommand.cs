using System.ComponentModel;
using System.Runtime.CompilerServices;

using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor
{
    /// <summary>
    /// A host's command. The editor shows it with its title, description and icon, follows its
    /// enabled state, and calls OnExecute when it runs.
    /// </summary>
    public abstract class CodeEditorCommand : INotifyPropertyChanged
    {
        private string _title = string.Empty;
        private string _description = string.Empty;
        private bool _enabled = true;

        protected CodeEditorCommand(string id, string iconId = null)
        {
            Id = id;
            IconId = iconId ?? id;
        }

        public string Id { get; }

        public string IconId { get; }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public string Description
        {
            get => _description;
            set { _description = value; OnPropertyChanged(); }
        }

        public bool Enabled
        {
            get => _enabled;
            set { _enabled = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract Task OnExecute(CommandArgs args);

        /// <summary>
        /// Called when the editor's options change.
        /// </summary>
        public virtual void OnOptionsChanged() { }

        /// <summary>
        /// Called when the editor's state changes.
        /// </summary>
        public virtual void OnStateChanged() { }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
