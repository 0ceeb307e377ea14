// Stand-in for the gong-wpf-dragdrop package, which the package registry used here does not serve.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Moves a dragged item to another place in the target ItemsControl's own ItemsSource list.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        private static IList? TargetList(IDropInfo dropInfo)
        {
            return dropInfo.VisualTarget is ItemsControl itemsControl && itemsControl.ItemsSource is IList list && list.Contains(dropInfo.Data) ? list : null;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = TargetList(dropInfo) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        public void Drop(IDropInfo dropInfo)
        {
            var list = TargetList(dropInfo);
            if (list == null) return;
            int oldIndex = list.IndexOf(dropInfo.Data);
            // Taking the item out first shifts every later index down by one.
            int newIndex = dropInfo.InsertIndex > oldIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            if (newIndex == oldIndex) return;
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, dropInfo.Data);
            if (dropInfo.VisualTarget is Selector selector) selector.SelectedItem = dropInfo.Data;
        }
    }
}
