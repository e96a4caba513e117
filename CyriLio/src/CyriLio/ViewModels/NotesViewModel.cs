using System.Windows.Input;
using CyriLio.ViewModels.Items.SessionNotes;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The text notes of a session note. Init data is the note's SessionNoteNotesItemViewModel; Done
    /// writes the text back to it (unless read-only) and returns to the note.
    /// </summary>
    public class NotesViewModel : ViewModelBase
    {
        private SessionNoteNotesItemViewModel _notesItem;

        private string _notes;
        public string Notes
        {
            get => _notes;
            set
            {
                if (_notes == value) return;
                _notes = value;
                RaisePropertyChanged();
            }
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                RaisePropertyChanged();
            }
        }

        public NotesViewModel() : base(false, true)
        {
        }

        private ICommand _notesDoneCommand;
        public ICommand NotesDoneCommand => _notesDoneCommand ??= new CanExecuteCommand(async () =>
        {
            if (_notesItem != null && !IsReadOnly)
                _notesItem.Notes = Notes;

            await CoreMethods.PopPageModel();
        });

        public override void Init(object initData)
        {
            _notesItem = (SessionNoteNotesItemViewModel)initData;
            Notes = _notesItem.Notes;
            IsReadOnly = _notesItem.IsReadOnly;
        }
    }
}
