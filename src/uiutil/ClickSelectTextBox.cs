/*
 * A TextBox that selects its whole text when clicked or tabbed into.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace com.ibm.team.filesystem.ui.uiutil
{
    public class ClickSelectTextBox : TextBox
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only the click that brings focus in is taken over; clicks in an already focused box
            // reach the base class and place the caret as usual.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
                // Marked handled so this click cannot collapse the selection that
                // OnGotKeyboardFocus just made.
                e.Handled = true;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SelectAll();
        }
    }
}
