// Stand-in for the drag-and-drop library LightingStudio.WPF.DragDrop, which no registry serves:
// attached properties that join WPF's drag events to an IDropTarget view model.
using System;
using System.Windows;
using System.Windows.Input;

namespace LightingStudio.WPF.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }
        object TargetItem { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        /// <summary>
        /// On an items control: an item dragged with the mouse is dragged with its DataContext as the data.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        /// <summary>
        /// The IDropTarget that is asked, for each drag over the element and each drop on it, with the
        /// DataContext under the mouse as TargetItem.
        /// </summary>
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null, OnDropHandlerChanged));

        // The item pressed on, and the item being dragged while a drag runs.
        static object pressedItem;
        static Point pressedAt;
        static object draggedItem;

        public static bool GetIsDragSource(UIElement element)
        {
            return (bool)element.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement element, bool value)
        {
            element.SetValue(IsDragSourceProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement element)
        {
            return (IDropTarget)element.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement element, IDropTarget value)
        {
            element.SetValue(DropHandlerProperty, value);
        }

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseDown;
                element.PreviewMouseMove += SourceMouseMove;
            }
        }

        static void OnDropHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = e.NewValue != null;
            element.DragOver -= TargetDragOver;
            element.Drop -= TargetDrop;
            if (e.NewValue != null)
            {
                element.DragOver += TargetDragOver;
                element.Drop += TargetDrop;
            }
        }

        static object DataContextOf(object element)
        {
            return (element as FrameworkElement)?.DataContext ?? (element as FrameworkContentElement)?.DataContext;
        }

        static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            pressedItem = DataContextOf(e.OriginalSource);
            // A press beside the items carries the control's own DataContext: nothing to drag.
            if (pressedItem == DataContextOf(sender))
            {
                pressedItem = null;
            }
            pressedAt = e.GetPosition(null);
        }

        static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            if (pressedItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(null) - pressedAt;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            draggedItem = pressedItem;
            pressedItem = null;
            try
            {
                System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, draggedItem, DragDropEffects.Move);
            }
            finally
            {
                draggedItem = null;
            }
        }

        static DropInfo CreateDropInfo(DragEventArgs e)
        {
            e.Handled = true;
            return new DropInfo { Data = draggedItem, TargetItem = DataContextOf(e.OriginalSource), Effects = DragDropEffects.None };
        }

        static void TargetDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo(e);
            if (draggedItem != null)
            {
                GetDropHandler((UIElement)sender).DragOver(dropInfo);
            }
            e.Effects = dropInfo.Effects;
        }

        static void TargetDrop(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo(e);
            if (draggedItem != null)
            {
                GetDropHandler((UIElement)sender).Drop(dropInfo);
            }
        }
    }
}
