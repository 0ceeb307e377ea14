/*
 * Acts as the drop target for tab groups, with two behaviours chosen by MainWindow.IsItemDropMode.
 * In item-drop mode, MainWindow converts the dragged data into items, which are appended to the
 * tab under the pointer. Otherwise the library's default handler performs the drop. Both paths
 * save through MainWindow.SaveData after changing the collection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace ORSMPad
{
    public class TabDropHandler : IDropTarget
    {
        private readonly MainWindow _mainWin;

        public TabDropHandler(MainWindow mainWin)
        {
            _mainWin = mainWin;
        }

        /// <summary>
        /// Finds the tab group under the drop point. It checks the target item itself, then its
        /// DataContext, then the nearest visual ancestor whose DataContext is a TabGroupItem. Null
        /// means the pointer is not over a tab.
        /// </summary>
        private TabGroupItem? GetTargetTabGroup(IDropInfo dropInfo)
        {
            // 1. ドロップ先のアイテムが直接TabGroupItemの場合
            if (dropInfo.TargetItem is TabGroupItem group) return group;

            // 2. FrameworkElement の DataContext が TabGroupItem の場合
            if (dropInfo.TargetItem is FrameworkElement fe && fe.DataContext is TabGroupItem group2) return group2;

            // 3. ビジュアルツリーを上に辿って TabGroupItem の DataContext を探す
            DependencyObject? current = (dropInfo.VisualTargetItem ?? dropInfo.VisualTarget) as DependencyObject;
            while (current != null)
            {
                if (current is FrameworkElement element && element.DataContext is TabGroupItem group3) return group3;
                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (_mainWin.IsItemDropMode)
            {
                var targetTab = GetTargetTabGroup(dropInfo);
                // Both conditions must hold; otherwise Effects is None and the drop is refused.
                if (_mainWin.CanAcceptDragData(dropInfo) && targetTab != null)
                {
                    dropInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
            }
            else
            {
                GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);
            }
        }

        public async void Drop(IDropInfo dropInfo)
        {
            if (_mainWin.IsItemDropMode)
            {
                // Extraction is awaited before the target tab is resolved from dropInfo.
                var draggedItems = await _mainWin.ExtractItemsFromDragDataAsync(dropInfo.Data);
                var targetTab = GetTargetTabGroup(dropInfo);
                if (draggedItems.Count > 0 && targetTab != null)
                {
                    // Items with a blank path are skipped, and so are items whose path the tab
                    // already holds, ignoring case. For example, dropping C:\A.txt onto a tab
                    // holding c:\a.txt adds nothing. Each added item joins targetTab.Items at
                    // once, so duplicates within one drop are skipped too.
                    foreach (var item in draggedItems)
                    {
                        // 複数アイテム対応として重複チェック
                        if (!string.IsNullOrWhiteSpace(item.TargetPath) && 
                            !targetTab.Items.Any(i => i.TargetPath.Equals(item.TargetPath, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Icons are fetched only for items that arrive without one.
                            if (item.IconSource == null)
                            {
                                item.IconSource = IconExtractor.GetIconOrThumbnail(item.TargetPath, item.Type);
                            }
                            targetTab.Items.Add(item);
                        }
                    }
                    _mainWin.SaveData();
                }
            }
            else
            {
                GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.Drop(dropInfo);
                _mainWin.SaveData();
            }
        }
    }
}
