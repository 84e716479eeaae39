// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): plain stand-in. An element with the attached
// IsDropTarget hands what is dragged over it and dropped on it to its drop handler (the attached DropHandler, or
// else its DataContext), which sets the allowed effects.
using System.Windows;
using System.Windows.Markup;
using GongSolutions.Wpf.DragDrop.Utilities;

[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]
[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>
        /// What is dragged: the drag's data object (files dragged in from outside come as a DataObject).
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The effects the handler allows; None refuses the drop.
        /// </summary>
        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Only data and effects here; the library's drop info also gives target item, target
    /// collection and insert index.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(object sender, DragEventArgs e)
        {
            // Always the raw data object here; the library gives the dragged items when they come
            // from its own drag source.
            Data = e.Data;
            Effects = DragDropEffects.None;
        }

        public object Data { get; }

        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
            {
                return;
            }

            element.PreviewDragEnter -= OnDragOver;
            element.PreviewDragOver -= OnDragOver;
            element.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragEnter += OnDragOver;
                element.PreviewDragOver += OnDragOver;
                element.PreviewDrop += OnDrop;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            // With neither handler found, nothing is allowed here; the library falls back to its
            // default drop handler.
            var handler = DropHandlerLookup.Find((UIElement)sender);
            var dropInfo = new DropInfo(sender, e);
            handler?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var handler = DropHandlerLookup.Find((UIElement)sender);
            var dropInfo = new DropInfo(sender, e);
            handler?.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
            }

            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}
