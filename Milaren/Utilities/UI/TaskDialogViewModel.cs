/*
 * Holds the bindable state of a task dialog: instruction and content text, icon, button text,
 * selected option index and the option list. Each setter compares the new value with the stored
 * one and returns early when they are equal, so PropertyChanged fires only on a real change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows;

using static Milaren.Utilities.UI.TaskDialog;

namespace Milaren.Utilities.UI
{
    /// <summary>
    /// ViewModel for TaskDialog
    /// </summary>
    public class TaskDialogViewModel : INotifyPropertyChanged
    {
        private string instructionText = string.Empty;
        private string contentText = string.Empty;
        private MessageIcon iconKind = MessageIcon.Information;
        /// <summary>
        /// Unlike the two text fields, this one starts as null rather than empty.
        /// </summary>
        private string? buttonText;
        /// <summary>
        /// Starts at 0, which is the first entry of Options when any exist.
        /// </summary>
        private int selectedOptionIndex;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string InstructionText
        {
            get => instructionText;
            set
            {
                if (instructionText == value) return;
                instructionText = value;
                OnPropertyChanged();
            }
        }

        public string ContentText
        {
            get => contentText;
            set
            {
                if (contentText == value) return;
                contentText = value;
                OnPropertyChanged();
            }
        }

        public MessageIcon IconKind
        {
            get => iconKind;
            set
            {
                if (iconKind == value) return;
                iconKind = value;
                OnPropertyChanged();
            }
        }

        public string? ButtonText
        {
            get => buttonText;
            set
            {
                if (buttonText == value) return;
                buttonText = value;
                OnPropertyChanged();
            }
        }

        public int SelectedOptionIndex
        {
            get => selectedOptionIndex;
            set
            {
                if (selectedOptionIndex == value) return;
                selectedOptionIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Getter-only, so bindings always see the same collection instance, and its own events
        /// report items added or removed.
        /// </summary>
        public ObservableCollection<TaskDialogOption> Options { get; } = new();

        /// <summary>
        /// CallerMemberName supplies the calling property's name; for example, setting ContentText
        /// raises PropertyChanged with "ContentText".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
