/*
 * Shows a modal WPF dialog with an instruction, content text, an optional stock system icon, and
 * either a list of command-link options or a single bottom button. The dialog state lives in a
 * TaskDialogViewModel that also serves as the DataContext. Changes to the icon or button text
 * redraw the icon and bottom area through UpdateUiFromState. Once the window is loaded, the first
 * option button receives focus. Clicking an option records its index in the view model and closes
 * the window, and callers read it back through SelectedOptionIndex after Show returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Milaren.Utilities.Interop;
using System.Collections.ObjectModel;

namespace Milaren.Utilities.UI
{
    public partial class TaskDialog : Window
    {
        private readonly TaskDialogViewModel viewModel;

        public TaskDialog(string instructionText, string contentText, MessageIcon icon)
        {
            InitializeComponent();
            this.viewModel = new TaskDialogViewModel
            {
                InstructionText = instructionText ?? string.Empty,
                ContentText = contentText ?? string.Empty,
                IconKind = icon,
            };

            this.DataContext = this.viewModel;

            // Redraws only for IconKind or ButtonText changes, because text and options reach the
            // UI through bindings.
            this.viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TaskDialogViewModel.IconKind) || e.PropertyName == nameof(TaskDialogViewModel.ButtonText))
                {
                    this.UpdateUiFromState();
                }
            };
            // The native handle only exists after SourceInitialized, so the window style cannot be
            // changed any earlier.
            this.SourceInitialized += (s, e) => this.HideCloseButton();
            this.Loaded += this.OnLoaded;
        }

        public ObservableCollection<TaskDialogOption> Options => this.viewModel.Options;

        public int SelectedOptionIndex => this.viewModel.SelectedOptionIndex;

        /// <summary>
        /// Switches the dialog to option mode and clears any button text. Only the first option
        /// gets the recommended text: options {"A","B"} with "Rec" give A the secondary text "Rec"
        /// and B an empty string.
        /// </summary>
        public void SetOptions(string[] options, string recommendedOptionText)
        {
            this.viewModel.ButtonText = null;
            this.viewModel.Options.Clear();
            for (int i = 0; i < options.Length; i++)
            {
                string secondaryText = i == 0 ? recommendedOptionText : string.Empty;
                this.viewModel.Options.Add(new TaskDialogOption
                {
                    Text = options[i],
                    SecondaryText = secondaryText,
                    Index = i,
                });
            }
        }

        /// <summary>
        /// Switches to single-button mode by clearing the options. Setting ButtonText notifies the
        /// view model, which makes the bottom border visible.
        /// </summary>
        public void SetButton(string buttonText)
        {
            this.viewModel.Options.Clear();
            this.viewModel.ButtonText = buttonText;
        }

        /// <summary>
        /// Declared on TaskDialog, so a call through a TaskDialog reference runs modally and blocks
        /// until the window closes. A call through a Window reference runs the base Show instead.
        /// </summary>
        public void Show()
        {
            this.ShowDialog();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateUiFromState();
            // Focus the Recommended button after layout completes.
            this.Dispatcher.BeginInvoke(new Action(this.FocusFirstCommandLinkButton), DispatcherPriority.Loaded);
        }

        private void OnCommandLinkClick(object sender, RoutedEventArgs e)
        {
            // Expects each option button's Tag to hold its int index. With any other sender, the
            // selection stays unchanged but the dialog still closes.
            if (sender is Button button && button.Tag is int index)
            {
                this.viewModel.SelectedOptionIndex = index;
            }
            this.Close();
        }

        private void UpdateUiFromState()
        {
            this.BottomBorder.Visibility = string.IsNullOrEmpty(this.viewModel.ButtonText) ? Visibility.Collapsed : Visibility.Visible;

            // Hidden rather than Collapsed keeps the icon's layout space, so the text does not
            // shift when no icon applies.
            this.IconImage.Visibility = Visibility.Hidden;
            this.IconImage.Source = null;

            ImageSource systemIcon = this.CreateSystemIcon(this.viewModel.IconKind);
            if (systemIcon != null)
            {
                this.IconImage.Source = systemIcon;
                this.IconImage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns null for any MessageIcon other than Information, Error or Warning, and also when
        /// the shell call fails.
        /// </summary>
        private ImageSource CreateSystemIcon(MessageIcon kind)
        {
            uint stockIconId;
            switch (kind)
            {
                case MessageIcon.Information:
                    stockIconId = NativeMethods.SIID_INFO;
                    break;
                case MessageIcon.Error:
                    stockIconId = NativeMethods.SIID_ERROR;
                    break;
                case MessageIcon.Warning:
                    stockIconId = NativeMethods.SIID_WARNING;
                    break;
                default:
                    return null;
            }

            var info = new NativeMethods.SHSTOCKICONINFO();
            // The shell call requires cbSize to be set to the struct size before it is made.
            info.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SHSTOCKICONINFO));
            int hr = NativeMethods.SHGetStockIconInfo((NativeMethods.SHSTOCKICONID)stockIconId, NativeMethods.SHGSI.SHGSI_ICON, ref info);
            if (hr != 0 || info.hIcon == IntPtr.Zero)
            {
                return null;
            }

            // The finally block destroys the icon handle returned by the shell whether or not the
            // bitmap conversion throws.
            try
            {
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // A frozen bitmap is read-only and can be used from any thread.
                source.Freeze();
                return source;
            }
            finally
            {
                NativeMethods.DestroyIcon(info.hIcon);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region -- TaskDialogOption --

        public class TaskDialogOption
        {
            public string Text { get; set; }
            public string SecondaryText { get; set; }
            public int Index { get; set; }
        }

        #endregion

        #region -- Utilities --

        /// <summary>
        /// Walks the visual tree depth-first and yields each matching descendant before that
        /// descendant's own children.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null) yield break;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child is T) yield return (T)child;

                foreach (T childOfChild in FindVisualChildren<T>(child))
                    yield return childOfChild;
            }
        }

        private void FocusFirstCommandLinkButton()
        {
            var buttons = this.FindVisualChildren<Button>(this.CommandLinksItemsControl).ToList();
            var firstButton = buttons.FirstOrDefault();
            if (firstButton != null)
            {
                // IsDefault lets Enter activate the first option.
                firstButton.IsDefault = true;
                firstButton.Focus();
                Keyboard.Focus(firstButton);
            }
        }

        private void HideCloseButton()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Remove close button
            if (hwnd == IntPtr.Zero) return;
            int currentStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_STYLE);
            // Clearing WS_SYSMENU removes the system menu and, with it, the title-bar close
            // button.
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_STYLE, currentStyle & ~NativeMethods.WS_SYSMENU);
        }

        #endregion
    }
}
