/*
 * Holds the launcher's tabs of items, loaded from data.json and settings.json beside the
 * executable, and writes both files back through SaveData after changes. Items arrive as files
 * dropped on an item list, as ItemDragHandler's JSON dropped on the tab strip, or as paths given
 * to the constructor, and each route goes through ExtractItemsFromDragDataAsync and then
 * RegisterItems. A double-click or Enter starts an item through the shell. A system-wide hotkey
 * brings the window forward; it needs the window handle, so it is registered in
 * OnSourceInitialized and again after the settings dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace ORSMPad
{
    public partial class MainWindow : Window
    {
        /// <summary>ItemDragHandler puts this before the JSON array of the dragged items.</summary>
        public const string ItemsDataPrefix = "ORSMPAD_ITEMS_JSON:";
        /// <summary>
        /// The same id is used to register, to unregister and to recognise the WM_HOTKEY message in
        /// WndProc, so there is at most one hotkey for this window.
        /// </summary>
        private const int HotkeyId = 1;
        private const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Both files sit in the program's folder, not in a per-user folder. A write failure there
        /// ends in SaveData's error message.
        /// </summary>
        private static readonly string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
        private static readonly string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// This one collection is both the ItemsSource of the tab control and what SaveData
        /// serializes, so edits to it show on screen and are saved.
        /// </summary>
        public ObservableCollection<TabGroupItem> Tabs { get; }
        /// <summary>
        /// The same instance is handed to SettingWindow. Whatever it holds afterwards is what
        /// SaveData writes and RegisterHotkey reads.
        /// </summary>
        private readonly AppSettings _settings;

        /// <summary>
        /// True while launcher items or files are dragged over the tab strip, false while a tab
        /// header is, so that TabDropHandler lets the default handler reorder the tabs.
        /// </summary>
        public bool IsItemDropMode { get; private set; }

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The paths are registered in the first visible tab as dropped files are.
        /// </summary>
        public MainWindow(string[] paths)
        {
            InitializeComponent();

            // A missing file gives one new tab and the default settings.
            Tabs = File.Exists(DataPath)
                ? JsonSerializer.Deserialize<ObservableCollection<TabGroupItem>>(File.ReadAllText(DataPath)) ?? new ObservableCollection<TabGroupItem>()
                : new ObservableCollection<TabGroupItem> { new TabGroupItem() };
            // A settings file that deserializes to null also gives the defaults.
            _settings = File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings()
                : new AppSettings();

            // Icons and broken-link flags are worked out again from the file system at every
            // start. A file deleted since the last run shows as broken.
            foreach (var item in Tabs.SelectMany(t => t.Items))
            {
                item.IconSource = IconExtractor.GetIconOrThumbnail(item.TargetPath, item.Type);
                // URLs are always treated as existing, as in the edit dialog.
                item.IsLinkBroken = !(item.Type == ItemType.Url || File.Exists(item.TargetPath) || Directory.Exists(item.TargetPath));
            }

            ApplyTheme(_settings.Theme);
            MainTabControl.ItemsSource = Tabs;
            MainTabControl.SelectedItem = Tabs.FirstOrDefault(t => t.IsVisible);
            // The tab strip's drop handler is set here in code and is given this window.
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(MainTabControl, new TabDropHandler(this));

            // The paths are registered only once the window has loaded. Wrapping them as a
            // FileDrop data object makes them go through the same resolving and titling as dropped
            // files. With no visible tab, the paths are dropped.
            Loaded += async (s, e) =>
            {
                var firstVisible = Tabs.FirstOrDefault(t => t.IsVisible);
                if (paths.Length > 0 && firstVisible != null)
                {
                    RegisterItems(firstVisible, await ExtractItemsFromDragDataAsync(new DataObject(DataFormats.FileDrop, paths)));
                }
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle exists from OnSourceInitialized onwards, so both the hook and the first
            // registration must wait until here.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            RegisterHotkey();
        }

        /// <summary>
        /// Registers the settings' hotkey system-wide, in place of any earlier one. ModifierKeys
        /// values are the MOD_ flags that RegisterHotKey takes.
        /// </summary>
        private void RegisterHotkey()
        {
            var handle = new WindowInteropHelper(this).Handle;
            // Unregistering first lets a changed hotkey replace the old one under the same id.
            // Key.None then leaves no hotkey at all.
            UnregisterHotKey(handle, HotkeyId);
            if (_settings.HotkeyKey != Key.None)
            {
                // WPF's ModifierKeys values match the MOD_ flags, so Ctrl together with Shift is
                // 2|4 = 6. KeyInterop converts the WPF key to a virtual-key code, so Key.F5
                // becomes 0x74.
                RegisterHotKey(handle, HotkeyId, (uint)_settings.HotkeyModifiers, (uint)KeyInterop.VirtualKeyFromKey(_settings.HotkeyKey));
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The wParam of WM_HOTKEY carries the id given to RegisterHotKey.
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotkeyId)
            {
                if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                Activate();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// "Light" or "Dark"; anything else is Dark.
        /// </summary>
        public static void ApplyTheme(string theme)
        {
            // The comparison is exact and case-sensitive, so "light" gives the dark theme.
            bool light = theme == "Light";
            Application.Current.Resources["BackgroundBrush"] = new SolidColorBrush(light ? Colors.White : Color.FromRgb(0x20, 0x24, 0x2E));
            Application.Current.Resources["ForegroundBrush"] = new SolidColorBrush(light ? Colors.Black : Colors.White);
        }

        public void SaveData()
        {
            try
            {
                // Data is written before settings, so if writing data.json throws, settings.json
                // is not written either.
                File.WriteAllText(DataPath, JsonSerializer.Serialize(Tabs, JsonOptions));
                File.WriteAllText(SettingsPath, JsonSerializer.Serialize(_settings, JsonOptions));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "データの保存に失敗しました:\n" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool CanAcceptDragData(IDropInfo dropInfo)
        {
            // Two shapes are accepted: a string that carries the items prefix, from an in-app
            // drag, or a data object holding FileDrop, from Explorer. Plain text is refused.
            return dropInfo.Data is string text
                ? text.StartsWith(ItemsDataPrefix, StringComparison.Ordinal)
                : dropInfo.Data is IDataObject data && data.GetDataPresent(DataFormats.FileDrop);
        }

        /// <summary>
        /// The items of ItemDragHandler's JSON, or one new item per dropped path. The data object
        /// is read before the await, because it is valid only during the drop event. Unreadable
        /// data gives an empty list.
        /// </summary>
        public async Task<List<LauncherItem>> ExtractItemsFromDragDataAsync(object data)
        {
            // For example, "ORSMPAD_ITEMS_JSON:[...]" leaves json as "[...]".
            string? json = data is string text && text.StartsWith(ItemsDataPrefix, StringComparison.Ordinal) ? text.Substring(ItemsDataPrefix.Length) : null;
            string[] paths = data is IDataObject dataObject && dataObject.GetData(DataFormats.FileDrop) is string[] dropped ? dropped : Array.Empty<string>();

            return await Task.Run(() =>
            {
                try
                {
                    // Only a JsonException becomes an empty list. Any other exception surfaces at
                    // the caller's await.
                    if (json != null) return JsonSerializer.Deserialize<List<LauncherItem>>(json) ?? new List<LauncherItem>();
                    return paths.Select(p =>
                    {
                        // A folder path ending in a separator is trimmed first, so "C:\Tools\" is
                        // titled "Tools". A file such as "C:\a\b.txt" is titled "b".
                        string path = PathHelper.ResolveFullPath(p);
                        var type = ItemEditWindow.GetItemType(path);
                        return new LauncherItem
                        {
                            TargetPath = path,
                            Title = type == ItemType.Folder ? Path.GetFileName(path.TrimEnd('\\', '/')) : Path.GetFileNameWithoutExtension(path),
                            Type = type
                        };
                    }).ToList();
                }
                catch (JsonException)
                {
                    return new List<LauncherItem>();
                }
            });
        }

        /// <summary>
        /// Adds the items to the tab, skipping a path already in it (ignoring case). With
        /// AutoFillBlankItems each fills the first blank slot, else it is appended.
        /// </summary>
        private void RegisterItems(TabGroupItem tab, List<LauncherItem> items)
        {
            foreach (var item in items)
            {
                // The check runs against the tab as it grows, so a path repeated within one drop
                // is added only once.
                if (tab.Items.Any(i => i.TargetPath.Equals(item.TargetPath, StringComparison.OrdinalIgnoreCase))) continue;
                item.IconSource = IconExtractor.GetIconOrThumbnail(item.TargetPath, item.Type);
                // A slot counts as blank when its TargetPath is empty or whitespace. Each filled
                // slot stops being blank, so with slots [A, blank, blank] two new items fill slots
                // 1 and 2 in order.
                var blank = _settings.AutoFillBlankItems ? tab.Items.FirstOrDefault(i => string.IsNullOrWhiteSpace(i.TargetPath)) : null;
                if (blank != null) tab.Items[tab.Items.IndexOf(blank)] = item;
                else tab.Items.Add(item);
            }
            // This saves once per call, even when every item was skipped.
            SaveData();
        }

        private void MainTabControl_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // A tab header drag carries a TabGroupItem, because the drag data object is created
            // from the dragged object. Anything else, such as launcher items or files, switches
            // the strip to item drops.
            IsItemDropMode = !e.Data.GetDataPresent(typeof(TabGroupItem));
        }

        private void ItemList_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops get Copy here. In-app item drags show None over an item list.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            // Handled, so the tab strip's drop handler does not act on the item area.
            e.Handled = true;
        }

        private async void ItemList_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // The list's DataContext is the tab it shows, so files land in the tab under the
            // pointer and not in the selected one.
            if (sender is FrameworkElement { DataContext: TabGroupItem tab } && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                RegisterItems(tab, await ExtractItemsFromDragDataAsync(e.Data));
            }
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem { DataContext: LauncherItem item }) Launch(item);
        }

        private void ItemList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && sender is ListBox { SelectedItem: LauncherItem item })
            {
                Launch(item);
                e.Handled = true;
            }
        }

        private void Launch(LauncherItem item)
        {
            // Blank slots do nothing.
            if (string.IsNullOrWhiteSpace(item.TargetPath)) return;
            try
            {
                // Shell execution lets folders, documents and URLs open with their associated
                // program. The runas verb asks for elevation, and refusing that prompt throws,
                // which ends in the error message below.
                var startInfo = new ProcessStartInfo(item.TargetPath) { UseShellExecute = true, Arguments = item.Arguments };
                if (item.RunAsAdmin) startInfo.Verb = "runas";
                Process.Start(startInfo);
                // The count goes up and is saved only after Process.Start returned without
                // throwing.
                item.LaunchCount++;
                SaveData();
                if (_settings.MinimizeOnLaunch) WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "起動に失敗しました:\n" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The context menu's PlacementTarget is the ListBox it was opened on, and all of its
            // selected items are edited together.
            if (((sender as MenuItem)?.Parent as ContextMenu)?.PlacementTarget is not ListBox list || list.SelectedItems.Count == 0) return;
            var dialog = new ItemEditWindow(list.SelectedItems.Cast<LauncherItem>().ToList(), Tabs) { Owner = this };
            if (dialog.ShowDialog() == true) SaveData();
        }

        /// <summary>
        /// While the box holds text, each list shows only items whose Title or TargetPath contains
        /// it (ignoring case) and that are not hidden in the filter.
        /// </summary>
        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilter();

        private void ApplyFilter()
        {
            string text = FilterTextBox.Text;
            foreach (var tab in Tabs)
            {
                // Each tab's default view gets its own filter built from the current text, and
                // null shows every item again. For example, "note" matches the title "Notepad".
                // Items marked HideInFilter vanish whenever the text is not empty, even when they
                // match.
                CollectionViewSource.GetDefaultView(tab.Items).Filter = string.IsNullOrEmpty(text) ? null : o =>
                    o is LauncherItem item && !item.HideInFilter &&
                    (item.Title.Contains(text, StringComparison.OrdinalIgnoreCase) || item.TargetPath.Contains(text, StringComparison.OrdinalIgnoreCase));
            }
        }

        private void AddTabButton_Click(object sender, RoutedEventArgs e)
        {
            var tab = new TabGroupItem();
            Tabs.Add(tab);
            // The filter is applied again so the new tab's view also follows the current filter
            // text.
            ApplyFilter();
            MainTabControl.SelectedItem = tab;
            SaveData();
        }

        private void TabListButton_Click(object sender, RoutedEventArgs e)
        {
            if (new TabListWindow(Tabs) { Owner = this }.ShowDialog() != true) return;
            // A hidden tab's content would otherwise stay on show.
            if (MainTabControl.SelectedItem is TabGroupItem { IsVisible: false })
            {
                MainTabControl.SelectedItem = Tabs.FirstOrDefault(t => t.IsVisible);
            }
            SaveData();
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings are saved and the hotkey is registered again only when the dialog
            // returns true.
            if (new SettingWindow(_settings) { Owner = this }.ShowDialog() != true) return;
            SaveData();
            RegisterHotkey();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the exact value "Minimize" acts; "None" or any other value leaves Esc doing
            // nothing here.
            if (e.Key == Key.Escape && _settings.EscAction == "Minimize")
            {
                WindowState = WindowState.Minimized;
            }
        }
    }
}
