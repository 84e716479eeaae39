/*
 * Lets code move keyboard focus to the element this behavior is attached to.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Belsarel.VI.App.Common.Components {
    public class FocusBehavior: Behavior<FrameworkElement> {
        public void Focus() {
            // Works only while attached; AssociatedObject is null otherwise.
            this.AssociatedObject.Focus();
        }
    }
}
