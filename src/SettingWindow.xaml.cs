/*
 * Edits an AppSettings object through a modal dialog. The constructor copies the stored values
 * into the check boxes and selects each combo-box entry whose Tag matches the stored string. OK
 * writes the controls back, then applies side effects in order: the current user's Run registry
 * entry, the Send To shortcut, and the theme through MainWindow.ApplyTheme. The hotkey sub-dialog
 * writes into the same settings object as soon as it is confirmed, so those values are already
 * changed even if this window is then cancelled.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System;

namespace ORSMPad
{
    public partial class SettingWindow : Window
    {
        private readonly AppSettings _settings;

        public SettingWindow(AppSettings settings)
        {
            InitializeComponent();
            _settings = settings;

            RunOnStartupCheckBox.IsChecked = _settings.RunOnStartup;
            MinimizeOnLaunchCheckBox.IsChecked = _settings.MinimizeOnLaunch;
            SendToCheckBox.IsChecked = _settings.RegisterSendTo;
            AutoFillBlankCheckBox.IsChecked = _settings.AutoFillBlankItems;

            // If no Tag matches the stored string, the combo box keeps whatever selection it
            // started with.
            foreach (ComboBoxItem item in EscActionComboBox.Items)
            {
                if ((string?)item.Tag == _settings.EscAction)
                {
                    EscActionComboBox.SelectedItem = item;
                    break;
                }
            }

            foreach (ComboBoxItem item in ThemeComboBox.Items)
            {
                if ((string?)item.Tag == _settings.Theme)
                {
                    ThemeComboBox.SelectedItem = item;
                    break;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // In collaboration mode the click does nothing at all: no values are written, no side
            // effects run and the window stays open.
            if (_settings.CollaborationMode) return;

            _settings.RunOnStartup = RunOnStartupCheckBox.IsChecked ?? false;
            _settings.MinimizeOnLaunch = MinimizeOnLaunchCheckBox.IsChecked ?? false;
            _settings.RegisterSendTo = SendToCheckBox.IsChecked ?? false;
            _settings.AutoFillBlankItems = AutoFillBlankCheckBox.IsChecked ?? false;
            
            if (EscActionComboBox.SelectedItem is ComboBoxItem escItem)
            {
                // A null Tag falls back to Minimize.
                _settings.EscAction = escItem.Tag?.ToString() ?? "Minimize";
            }

            // スタートアップ登録
            SetStartup(_settings.RunOnStartup);

            // SendToメニュー登録
            SetSendToMenu(_settings.RegisterSendTo);

            if (ThemeComboBox.SelectedItem is ComboBoxItem themeItem)
            {
                _settings.Theme = themeItem.Tag?.ToString() ?? "Dark";
            }
            // The theme is applied even when the selection did not change, so OK always re-applies
            // the stored Theme.
            MainWindow.ApplyTheme(_settings.Theme);

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Adds or removes a value under the current user's Run key; the command line is the quoted
        /// executable path followed by -startup. Disabling when the value is absent is not an
        /// error, because DeleteValue is told not to throw. Exceptions are shown in a message box
        /// and not rethrown, so OK still closes the window.
        /// </summary>
        private void SetStartup(bool enable)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (key != null)
                {
                    if (enable)
                    {
                        // If the process path cannot be read, enabling writes nothing and reports
                        // nothing.
                        string exePath = Process.GetCurrentProcess().MainModule?.FileName ?? "";
                        if (!string.IsNullOrEmpty(exePath))
                        {
                            key.SetValue("ORSMPad", $"\"{exePath}\" -startup");
                        }
                    }
                    else
                    {
                        key.DeleteValue("ORSMPad", false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "スタートアップ設定の変更に失敗しました: " + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Creates or deletes a .lnk in the user's Send To folder. The shortcut is built through
        /// the WScript.Shell COM object, late-bound with dynamic. If that ProgID is not registered,
        /// nothing is created and no error is shown.
        /// </summary>
        private void SetSendToMenu(bool enable)
        {
            try
            {
                string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), "ORSMPad.lnk");
                if (enable)
                {
                    string exePath = Process.GetCurrentProcess().MainModule?.FileName ?? "";
                    if (!string.IsNullOrEmpty(exePath))
                    {
                        Type? t = Type.GetTypeFromProgID("WScript.Shell");
                        if (t != null)
                        {
                            dynamic shell = Activator.CreateInstance(t)!;
                            var shortcut = shell.CreateShortcut(shortcutPath);
                            shortcut.TargetPath = exePath;
                            shortcut.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            shortcut.Description = "ORSMPad にアイテムを登録";
                            shortcut.Save();
                        }
                    }
                }
                else
                {
                    if (File.Exists(shortcutPath))
                    {
                        File.Delete(shortcutPath);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "「送る」メニュー設定の変更に失敗しました: " + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the hotkey editor owned by this window, seeded with the stored modifiers, key and
        /// display text (null passed as empty). Only a true dialog result copies the three chosen
        /// values back.
        /// </summary>
        private void OpenHotkeyEdit_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new HotkeyEditWindow(_settings.HotkeyModifiers, _settings.HotkeyKey, _settings.HotkeyDisplayText ?? "")
            {
                Owner = this
            };
            if (dialog.ShowDialog() == true)
            {
                _settings.HotkeyModifiers = dialog.SelectedModifiers;
                _settings.HotkeyKey = dialog.SelectedKey;
                _settings.HotkeyDisplayText = dialog.SelectedDisplayText;
            }
        }
    }
}
