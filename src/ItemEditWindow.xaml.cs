/*
 * Modal dialog that edits one or several LauncherItems and the tab groups they belong to. The
 * constructor fills the controls from the first item and builds one GroupSelectViewModel per tab,
 * remembering each starting toggle in _initialBelonging. OkButton_Click writes the fields back,
 * with path, title and arguments only for a single item. It then adds items to or removes them
 * from each tab's Items, reusing or leaving blank placeholder slots so other items keep their
 * positions. DeleteFileButton_Click moves the shown path to the recycle bin; Enter and Escape map
 * to OK and Cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ORSMPad
{
    public partial class ItemEditWindow : Window
    {
        /// <summary>
        /// This is the caller's own list, so its items are edited in place.
        /// </summary>
        private readonly List<LauncherItem> _targetItems;
        private readonly bool _isMultiple;
        public List<GroupSelectViewModel> GroupViewModels { get; set; } = new List<GroupSelectViewModel>();
        private readonly List<TabGroupItem> _allTabs;
        /// <summary>Each tab's toggle state when the dialog opened.</summary>
        private readonly Dictionary<TabGroupItem, bool> _initialBelonging = new Dictionary<TabGroupItem, bool>();

        public ItemEditWindow(List<LauncherItem> items, IEnumerable<TabGroupItem> tabs)
        {
            InitializeComponent();
            _targetItems = items;
            _isMultiple = items.Count > 1;
            _allTabs = tabs.ToList();

            // With an empty list, a fresh LauncherItem supplies default values for the controls.
            var firstItem = items.Count > 0 ? items[0] : new LauncherItem();

            // ── パス・種別・タイトル ────────────────────────────────
            if (_isMultiple)
            {
                TitleTextBox.IsEnabled   = false;
                TitleTextBox.Text        = "(複数選択中)";
                PathTextBox.IsEnabled    = false;
                PathTextBox.Text         = "(複数選択中)";
                // Set after the path box, whose TextChanged would otherwise overwrite the label.
                TypeLabel.Text = "MULTIPLE";
                ArgumentsTextBox.IsEnabled = false;
                DeleteFileButton.IsEnabled = false;
                LaunchCountTextBlock.Text  = "起動回数: (複数選択中)";
            }
            else
            {
                PathTextBox.Text         = firstItem.TargetPath;
                // Shows BLANK for an empty path or a Blank type, otherwise the enum name in upper
                // case, e.g. ItemType.Folder gives FOLDER.
                TypeLabel.Text           = (string.IsNullOrEmpty(firstItem.TargetPath) || firstItem.Type == ItemType.Blank) ? "BLANK" : firstItem.Type.ToString().ToUpper();
                TitleTextBox.Text        = firstItem.Title;
                ArgumentsTextBox.Text    = firstItem.Arguments;
                LaunchCountTextBlock.Text = $"起動回数: {firstItem.LaunchCount} 回";
            }
            CommentTextBox.Text         = firstItem.Comment;
            RunAsAdminCheckBox.IsChecked = firstItem.RunAsAdmin;
            HideFilterCheckBox.IsChecked = firstItem.HideInFilter;

            // ── グループ所属リスト構築 ────────────────────────────
            Func<string, string> NormalizePath = p => (p ?? string.Empty).Trim().TrimEnd('\\', '/');
            // NormalizePath trims spaces and trailing slashes and turns null into empty, so "
            // C:\Tools\ " and "C:\Tools" compare equal; the matching below also ignores case.
            string firstNorm = NormalizePath(firstItem.TargetPath);

            foreach (var tab in _allTabs)
            {
                // Counts only occupied slots; blank placeholders have an empty or whitespace path.
                int count = tab.Items.Count(i => !string.IsNullOrWhiteSpace(i.TargetPath));
                // Membership is judged only by the first item's path. In multi-select, every
                // toggle therefore starts from that item's state, and OK applies only the toggles
                // that were changed.
                bool isBelonging = !string.IsNullOrEmpty(firstNorm) &&
                                   tab.Items.Any(i => NormalizePath(i.TargetPath).Equals(firstNorm, StringComparison.OrdinalIgnoreCase));
                // An empty first path never counts as belonging, so for a blank item every toggle
                // starts off.
                _initialBelonging[tab] = isBelonging;
                GroupViewModels.Add(new GroupSelectViewModel
                {
                    Header      = tab.Header,
                    TargetTab   = tab,
                    ItemCount   = count,
                    IsBelonging = isBelonging
                });
            }
            GroupButtonsControl.ItemsSource = GroupViewModels;

            // Focus is set once the window has loaded. A single item opens with its title
            // selected; several items open with the shared comment selected, since the other text
            // boxes are disabled.
            Loaded += (s, e) =>
            {
                if (!_isMultiple) { TitleTextBox.Focus(); TitleTextBox.SelectAll(); }
                else              { CommentTextBox.Focus(); CommentTextBox.SelectAll(); }
            };
        }

        /// <summary>
        /// Acts on the path box's trimmed text, and the button is disabled in multi-select, so only
        /// the single edited item is affected.
        /// </summary>
        private void DeleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            string path = PathTextBox.Text.Trim();
            // An empty path, or one that is neither an existing file nor an existing folder, is
            // rejected before any confirmation is asked.
            if (string.IsNullOrEmpty(path) || (!File.Exists(path) && !Directory.Exists(path)))
            {
                MessageBox.Show(this, "指定されたファイルまたはフォルダが存在しません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var result = MessageBox.Show(this, $"以下のアイテムをゴミ箱へ移動しますか？\n\n【パス】{path}", "ファイルの削除確認", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // The Microsoft.VisualBasic FileSystem calls move the file or folder to the
                    // recycle bin rather than deleting it outright; OnlyErrorDialogs shows no
                    // progress UI but still reports errors in a dialog.
                    if (File.Exists(path))
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    else if (Directory.Exists(path))
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

                    // The item now points at a missing path, so it is flagged as broken at once;
                    // the button is then disabled so the deletion cannot be repeated.
                    if (_targetItems.Count > 0)
                        _targetItems[0].IsLinkBroken = true;

                    DeleteFileButton.IsEnabled = false;
                    DeleteFileButton.Content = "削除済み";
                    DeleteFileButton.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#6B7280"));
                    DeleteFileButton.Foreground = System.Windows.Media.Brushes.White;
                    MessageBox.Show(this, "ゴミ箱へ移動しました。", "完了", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "削除に失敗しました:\n" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // At least one group must stay selected, so an item cannot be left in no tab; nothing
            // is changed when this check fails.
            if (!GroupViewModels.Any(g => g.IsBelonging))
            {
                MessageBox.Show(this, "グループは最低1つ選択してください。", "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Func<string, string> NormalizePath = p => (p ?? string.Empty).Trim().TrimEnd('\\', '/');
            // In multi-select the fields also start from the first item, so only changed fields
            // are applied to all items.
            bool setComment = !_isMultiple || CommentTextBox.Text != _targetItems[0].Comment;
            bool setRunAsAdmin = !_isMultiple || RunAsAdminCheckBox.IsChecked != _targetItems[0].RunAsAdmin;
            bool setHideInFilter = !_isMultiple || HideFilterCheckBox.IsChecked != _targetItems[0].HideInFilter;

            foreach (var item in _targetItems)
            {
                // ── アイテム基本情報の更新 ────────────────────────────
                if (!_isMultiple)
                {
                    // In single-item mode the path is resolved through PathHelper before it is
                    // stored. SetTypeLabel then sets both the item's Type and the label from the
                    // stored path.
                    item.TargetPath  = PathHelper.ResolveFullPath(PathTextBox.Text.Trim());
                    item.Title       = TitleTextBox.Text;
                    item.Arguments   = ArgumentsTextBox.Text;
                    SetTypeLabel(item.TargetPath, item);

                    // URLs count as present without a disk check; other types are flagged broken
                    // when no file or folder exists at the path. The icon is reloaded because the
                    // path or type may have changed.
                    bool exists  = item.Type == ItemType.Url || File.Exists(item.TargetPath) || Directory.Exists(item.TargetPath);
                    item.IsLinkBroken = !exists;
                    item.IconSource   = IconExtractor.GetIconOrThumbnail(item.TargetPath, item.Type);
                }
                if (setComment)      item.Comment      = CommentTextBox.Text;
                // An indeterminate checkbox (null) is stored as false.
                if (setRunAsAdmin)   item.RunAsAdmin   = RunAsAdminCheckBox.IsChecked ?? false;
                if (setHideInFilter) item.HideInFilter = HideFilterCheckBox.IsChecked ?? false;

                // ── 各タブの所属状態との同期 ──
                string norm = NormalizePath(item.TargetPath);
                // Each item is matched in each tab by its normalized path, taken after the path
                // update above, so a single item whose path was changed is matched by its new
                // path.
                foreach (var vm in GroupViewModels)
                {
                    var tab = vm.TargetTab;
                    // In multi-select, a toggle the user left untouched is skipped, so an item
                    // whose membership already differed from the first item's keeps it in that
                    // tab.
                    if (_isMultiple && vm.IsBelonging == _initialBelonging[tab]) continue;
                    bool isCurrentlyInTab = tab.Items.Any(i => NormalizePath(i.TargetPath).Equals(norm, StringComparison.OrdinalIgnoreCase));

                    // Example: adding C to a tab holding [A, blank, B] gives [A, C, B]; a tab
                    // holding [A, B] with no blank slot gives [A, B, C].
                    if (vm.IsBelonging && !isCurrentlyInTab)
                    {
                        // 新規追加: 空きブランクがあれば埋め、なければ末尾に追加
                        var firstBlank = tab.Items.FirstOrDefault(i => string.IsNullOrWhiteSpace(i.TargetPath));
                        if (firstBlank != null)
                        {
                            int idx = tab.Items.IndexOf(firstBlank);
                            // The same LauncherItem instance is placed in the tab, so later edits
                            // to it show in every tab that holds it.
                            tab.Items[idx] = item;
                        }
                        else
                        {
                            tab.Items.Add(item);
                        }
                    }
                    else if (!vm.IsBelonging && isCurrentlyInTab)
                    {
                        // グループから切り離す: 空きブランクとして、擬似空白を代入（物理削除して穴を開けない）
                        var matched = tab.Items.FirstOrDefault(i => NormalizePath(i.TargetPath).Equals(norm, StringComparison.OrdinalIgnoreCase));
                        if (matched != null)
                        {
                            int idx = tab.Items.IndexOf(matched);
                            // Only the first matching slot is replaced. Removing A from [A, C, B]
                            // gives [blank, C, B], keeping C and B in place.
                            tab.Items[idx] = new LauncherItem { Type = ItemType.Blank };
                        }
                    }
                }
            }

            // The items and tabs were already changed in place above; DialogResult true only
            // reports acceptance.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes no fields or memberships back; only a recycle-bin move done earlier in
            // the dialog persists.
            DialogResult = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes to OK from any control, including the text boxes, and Escape goes to
            // Cancel. Handled stops the key from reaching further handlers.
            if (e.Key == Key.Enter) { OkButton_Click(sender, e); e.Handled = true; }
            else if (e.Key == Key.Escape) { CancelButton_Click(sender, e); e.Handled = true; }
        }

        /// <summary>
        /// While typing, only the label is updated; the item's Type is set on OK.
        /// </summary>
        private void PathTextBox_TextChanged(object sender, TextChangedEventArgs e) => SetTypeLabel(PathTextBox.Text.Trim());

        /// <summary>
        /// When an item is given, the same detected type is also stored on it.
        /// </summary>
        private void SetTypeLabel(string path, LauncherItem? item = null)
        {
            var type = GetItemType(path);
            TypeLabel.Text = type.ToString().ToUpper();
            if (item != null) item.Type = type;
        }

        /// <summary>
        /// Tests run in a fixed order: empty gives Blank, an existing directory gives Folder, an
        /// http/https prefix or .url gives Url, .exe/.bat/.cmd/.lnk gives Application, and anything
        /// else gives File. Only the folder test touches the disk, so "C:\missing\tool.exe" is
        /// still Application, while an existing folder named "x.exe" is Folder.
        /// </summary>
        public static ItemType GetItemType(string path)
        {
            if (string.IsNullOrEmpty(path))                                return ItemType.Blank;
            if (Directory.Exists(path))                                    return ItemType.Folder;
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".url", StringComparison.OrdinalIgnoreCase))   return ItemType.Url;
            if (path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))   return ItemType.Application;
                                                                           return ItemType.File;
        }
    }
}
