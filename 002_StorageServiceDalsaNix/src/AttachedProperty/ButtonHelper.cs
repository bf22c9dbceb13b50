/*
 * Defines an attached CornerRadius property that any UIElement can carry. Because it is registered
 * with Inherits, the value flows down the element tree, and it defaults to 0 on every corner.
 */
using System.Windows;

namespace StorageService.DalsaNix.AttachedProperty
{
    public static class ButtonHelper
    {
        /// <summary>
        /// With Inherits, a child that sets no value of its own reads the value of its nearest
        /// ancestor that does.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius),
                typeof(ButtonHelper), new FrameworkPropertyMetadata(new CornerRadius(0),FrameworkPropertyMetadataOptions.Inherits));



        public static void SetCornerRadius(UIElement element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }
        public static CornerRadius GetCornerRadius(UIElement element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

    }
}
