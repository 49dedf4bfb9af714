namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Behavior
{
    using System.Windows;

    /// <summary>
    /// Lets a view model close its window through a binding by setting IsClose to true.
    /// </summary>
    public class WindowBehavior
    {
        /// <summary>
        /// Properties for close the window
        /// </summary>
        public static readonly DependencyProperty IsCloseProperty =
         DependencyProperty.RegisterAttached("IsClose", typeof(bool), typeof(WindowBehavior), new PropertyMetadata(false, OnIsCloseChanged));

        public static void SetIsClose(UIElement element, bool value)
        {
            element.SetValue(IsCloseProperty, value);
        }

        public static bool GetIsClose(UIElement element)
        {
            return (bool)element.GetValue(IsCloseProperty);
        }

        /// <summary>
        /// Executes this method when the IsClose property had changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true on a Window closes it; setting false, or attaching this to
            // another element, does nothing.
            if (d is Window w && (bool)e.NewValue)
                w.Close();
        }
    }
}
