/*
 * Serves as the drag source for launcher items. When a drag starts it serializes the selected
 * LauncherItem objects to JSON, puts MainWindow.ItemsDataPrefix in front of the string and offers
 * it as copy-or-move data. All drop-side work is left to the target.
 */
using System;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using System.Text.Json;
using System.Linq;

namespace ORSMPad
{
    public class ItemDragHandler : IDragSource
    {
        public void StartDrag(IDragInfo dragInfo)
        {
            // Entries that are not LauncherItem are filtered out. If none remain, Data and Effects
            // are left unset.
            var items = dragInfo.SourceItems?.OfType<LauncherItem>().ToList();
            if (items != null && items.Count > 0)
            {
                var json = JsonSerializer.Serialize(items);
                dragInfo.Data = MainWindow.ItemsDataPrefix + json;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            // ドロップ先での処理のため、ここでは何もしない
        }

        public void DragDropDone(DragDropEffects dropEffect, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public void DragDropOperationFinished(DragDropEffects dropEffect, IDragInfo dragInfo)
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }
}
