// Stand-in for the gong-wpf-dragdrop package, which the package registry used here does not serve.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight { get; } = typeof(DropTargetHighlightAdorner);
    }

    /// <summary>
    /// Covers the target item with a translucent blue box while the drag is over it.
    /// </summary>
    public class DropTargetHighlightAdorner : Adorner
    {
        private static readonly Brush Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF));
        private static readonly Pen Border = new Pen(Brushes.DodgerBlue, 2);

        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The adorner must not take the hit test, or the drag would no longer find the item below.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Fill, Border, new Rect(AdornedElement.RenderSize));
        }
    }
}
