/*
 * Drives a control's protected mouse handlers by reflection, so tests need neither a shown window
 * nor real input. Click is a Press followed by a Release of the same button.
 */
using System.Reflection;
using System.Windows.Forms;

namespace SignalBox.Tests
{
    /// <summary>
    /// Presses and releases a mouse button on a control, through the control's own handlers.
    /// </summary>
    internal static class Mouse
    {
        public static void Press(Control control, MouseButtons button)
        {
            Raise(control, "OnMouseDown", button);
        }

        public static void Release(Control control, MouseButtons button)
        {
            Raise(control, "OnMouseUp", button);
        }

        public static void Move(Control control)
        {
            Raise(control, "OnMouseMove", MouseButtons.None);
        }

        public static void Click(Control control, MouseButtons button)
        {
            Press(control, button);
            Release(control, button);
        }

        private static void Raise(Control control, string handler, MouseButtons button)
        {
            // Every event is at 0,0 with a click count of 1 and no wheel movement. Move passes no
            // button.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, 0, 0, 0) });
        }
    }
}
