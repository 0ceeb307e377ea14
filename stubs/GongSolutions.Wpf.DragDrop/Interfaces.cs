// Stand-in for the gong-wpf-dragdrop package, which the package registry used here does not serve.
// Only the members that ORSMPad calls are here.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Decides whether a drag starts from an ItemsControl and what it carries.
    /// </summary>
    public interface IDragSource
    {
        bool CanStartDrag(IDragInfo dragInfo);
        /// <summary>Fills Data and Effects; no drag starts while Data stays null.</summary>
        void StartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);
        void DragCancelled();
        /// <summary>Returns true when the exception thrown during the drag is handled.</summary>
        bool TryCatchOccurredException(Exception exception);
    }

    public interface IDragInfo
    {
        IEnumerable SourceItems { get; }
        object? Data { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>What the drag source put in, or the WPF IDataObject for a drag from outside the program.</summary>
        object Data { get; }
        /// <summary>The data item of the container under the pointer; null outside any container.</summary>
        object? TargetItem { get; }
        /// <summary>The element that has IsDropTarget.</summary>
        UIElement VisualTarget { get; }
        UIElement? VisualTargetItem { get; }
        /// <summary>The index in the target's items where a dropped item goes.</summary>
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
        /// <summary>An Adorner type with a (UIElement) constructor, drawn over VisualTargetItem.</summary>
        Type? DropTargetAdorner { get; set; }
    }
}
