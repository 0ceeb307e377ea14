// Stand-in for the gong-wpf-dragdrop package, which the package registry used here does not serve.
// It runs on WPF's own drag and drop: System.Windows.DragDrop.DoDragDrop and the drag events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));
        public static IDragSource? GetDragHandler(UIElement element) => (IDragSource?)element.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement element, IDragSource? value) => element.SetValue(DragHandlerProperty, value);

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));
        public static IDropTarget? GetDropHandler(UIElement element) => (IDropTarget?)element.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement element, IDropTarget? value) => element.SetValue(DropHandlerProperty, value);

        /// <summary>Used by a drop target that has no DropHandler of its own.</summary>
        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        // One press and one drag can be under way at a time in the program.
        private static ItemsControl? _pressSource;
        private static DependencyObject? _pressContainer;
        private static Point _pressPoint;
        private static bool _selectOnRelease;
        private static DragInfo? _dragInfo;
        private static IDragSource? _dragHandler;
        private static Adorner? _adorner;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl) return;
            itemsControl.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            itemsControl.PreviewMouseMove -= OnPreviewMouseMove;
            itemsControl.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
            if (!(bool)e.NewValue) return;
            itemsControl.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            itemsControl.PreviewMouseMove += OnPreviewMouseMove;
            itemsControl.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            element.AllowDrop = (bool)e.NewValue;
            if (!(bool)e.NewValue) return;
            element.DragEnter += OnDragOver;
            element.DragOver += OnDragOver;
            element.DragLeave += OnDragLeave;
            element.Drop += OnDrop;
        }

        private static DependencyObject? ContainerAt(ItemsControl itemsControl, object originalSource)
        {
            return originalSource is Visual visual ? ItemsControl.ContainerFromElement(itemsControl, visual) : null;
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            var container = ContainerAt(itemsControl, e.OriginalSource);
            _pressSource = container == null || e.ClickCount != 1 ? null : itemsControl;
            _pressContainer = container;
            _pressPoint = e.GetPosition(itemsControl);
            _selectOnRelease = false;
            if (_pressSource is ListBox listBox && listBox.SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None
                && listBox.SelectedItems.Contains(listBox.ItemContainerGenerator.ItemFromContainer(container!)))
            {
                // A press on one of several selected items keeps them all selected, so that they can be
                // dragged together; the release selects the pressed item alone when no drag started.
                _selectOnRelease = true;
                e.Handled = true;
            }
        }

        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender != _pressSource) return;
            if (_selectOnRelease && _pressSource is ListBox listBox)
                listBox.SelectedItem = listBox.ItemContainerGenerator.ItemFromContainer(_pressContainer!);
            _pressSource = null;
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            if (sender != _pressSource || _pressContainer == null) return;
            if (e.LeftButton != MouseButtonState.Pressed) { _pressSource = null; return; }
            var move = e.GetPosition(itemsControl) - _pressPoint;
            if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            _pressSource = null;

            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(_pressContainer);
            var sourceItems = itemsControl is ListBox listBox && listBox.SelectedItems.Contains(item)
                ? listBox.SelectedItems.Cast<object>().ToList()
                : new List<object> { item };
            var dragInfo = new DragInfo(sourceItems);
            var handler = GetDragHandler(itemsControl);
            // Without a DragHandler this stub drags only the pressed item, even when several are
            // selected. The default drag handler of gong-wpf-dragdrop passes all selected items as
            // one list.
            if (handler == null)
            {
                dragInfo.Data = item;
                dragInfo.Effects = DragDropEffects.Move;
            }
            else if (handler.CanStartDrag(dragInfo))
            {
                handler.StartDrag(dragInfo);
            }
            if (dragInfo.Data == null) return;

            _dragInfo = dragInfo;
            _dragHandler = handler;
            try
            {
                // The data object names the data's type, so a drop target can tell what is dragged.
                var result = System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(dragInfo.Data), dragInfo.Effects);
                if (result == DragDropEffects.None) handler?.DragCancelled();
                handler?.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex) when (handler != null && handler.TryCatchOccurredException(ex))
            {
            }
            finally
            {
                _dragInfo = null;
                _dragHandler = null;
                RemoveAdorner();
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo((UIElement)sender, e, _dragInfo);
            (GetDropHandler(dropInfo.VisualTarget) ?? DefaultDropHandler).DragOver(dropInfo);
            e.Effects = ToEventEffects(dropInfo.Effects, e);
            e.Handled = true;

            if (_adorner != null && (_adorner.AdornedElement != dropInfo.VisualTargetItem || _adorner.GetType() != dropInfo.DropTargetAdorner))
                RemoveAdorner();
            if (_adorner == null && dropInfo.DropTargetAdorner != null && dropInfo.VisualTargetItem != null
                && AdornerLayer.GetAdornerLayer(dropInfo.VisualTargetItem) is AdornerLayer layer)
            {
                _adorner = (Adorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, dropInfo.VisualTargetItem)!;
                layer.Add(_adorner);
            }
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = new DropInfo((UIElement)sender, e, _dragInfo);
            var handler = GetDropHandler(dropInfo.VisualTarget) ?? DefaultDropHandler;
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
                _dragHandler?.Dropped(dropInfo);
            }
            e.Effects = ToEventEffects(dropInfo.Effects, e);
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the effects that the source allows, and one of them: Copy unless Shift asks for Move, so
        /// that a drag from Explorer is never told its files were moved.
        /// </summary>
        private static DragDropEffects ToEventEffects(DragDropEffects effects, DragEventArgs e)
        {
            effects &= e.AllowedEffects;
            if (effects.HasFlag(DragDropEffects.Copy) && effects.HasFlag(DragDropEffects.Move))
                effects = e.KeyStates.HasFlag(DragDropKeyStates.ShiftKey) ? DragDropEffects.Move : DragDropEffects.Copy;
            return effects;
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }

        private class DragInfo : IDragInfo
        {
            public DragInfo(IEnumerable sourceItems) { SourceItems = sourceItems; }
            public IEnumerable SourceItems { get; }
            public object? Data { get; set; }
            public DragDropEffects Effects { get; set; }
        }

        private class DropInfo : IDropInfo
        {
            public DropInfo(UIElement visualTarget, DragEventArgs e, DragInfo? dragInfo)
            {
                VisualTarget = visualTarget;
                Data = dragInfo?.Data ?? e.Data;
                if (visualTarget is not ItemsControl itemsControl) return;
                VisualTargetItem = ContainerAt(itemsControl, e.OriginalSource) as UIElement;
                if (VisualTargetItem == null)
                {
                    InsertIndex = itemsControl.Items.Count;
                    return;
                }
                // This stub compares only the horizontal position, so in a vertical list the
                // insert index does not follow the pointer's height. gong-wpf-dragdrop uses the
                // vertical position for vertically arranged items.
                TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(VisualTargetItem);
                // A drop on the far half of an item goes after it.
                InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(VisualTargetItem)
                    + (e.GetPosition(VisualTargetItem).X > VisualTargetItem.RenderSize.Width / 2 ? 1 : 0);
            }

            public object Data { get; }
            public object? TargetItem { get; }
            public UIElement VisualTarget { get; }
            public UIElement? VisualTargetItem { get; }
            public int InsertIndex { get; }
            public DragDropEffects Effects { get; set; }
            public Type? DropTargetAdorner { get; set; }
        }
    }
}
