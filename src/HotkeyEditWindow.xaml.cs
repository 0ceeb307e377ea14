/*
 * Records a global hotkey in a modal dialog. It starts from the modifiers, key and text it is
 * given, and each non-modifier key press replaces them with that key plus the modifiers held at
 * that moment. OK and Cancel report the choice through DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ORSMPad
{
    public partial class HotkeyEditWindow : Window
    {
        /// <summary>
        /// These keep the constructor's values until a key is pressed. After Cancel they still hold
        /// the last press, so only DialogResult tells whether the choice was confirmed.
        /// </summary>
        public ModifierKeys SelectedModifiers { get; private set; }
        public Key SelectedKey { get; private set; }
        public string SelectedDisplayText { get; private set; }

        public HotkeyEditWindow(ModifierKeys modifiers, Key key, string displayText)
        {
            InitializeComponent();
            SelectedModifiers = modifiers;
            SelectedKey = key;
            SelectedDisplayText = displayText;
            HotkeyTextBlock.Text = displayText;
        }

        /// <summary>
        /// Every press is taken as the new combination, so Enter, Esc and Alt do not act on the
        /// dialog. A modifier key alone changes nothing.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Alt combinations arrive as Key.System.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or
                Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin) return;

            var modifiers = Keyboard.Modifiers;
            var parts = new List<string>();
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            // Key names come from the enum, so Ctrl, Shift and F5 pressed together give "Ctrl +
            // Shift + F5". The order is always Ctrl, Alt, Shift, Win, whatever order they were
            // pressed in.
            parts.Add(key.ToString());

            SelectedModifiers = modifiers;
            SelectedKey = key;
            SelectedDisplayText = string.Join(" + ", parts);
            HotkeyTextBlock.Text = SelectedDisplayText;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
