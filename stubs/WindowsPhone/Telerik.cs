// Small working replacement of Telerik's RadMessageBox (Telerik.Windows.Controls): the box is printed on the host's
// screen; a tap on a button, or the back key, closes it and calls the handler.
using System;
using System.Windows;
using WindowsPhone;

namespace Telerik.Windows.Controls
{
    public class MessageBoxClosedEventArgs : EventArgs
    {
        public object ClickedButton { get; internal set; }
        public int ButtonIndex { get; internal set; }
    }

    public static class RadMessageBox
    {
        internal static object[] OpenButtons;
        private static Action<MessageBoxClosedEventArgs> _closedHandler;

        public static void Show(object[] buttonsContent, string title, string message, object checkBoxContent, bool isCheckBoxChecked,
            bool vibrate, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, Action<MessageBoxClosedEventArgs> closedHandler)
        {
            OpenButtons = buttonsContent;
            _closedHandler = closedHandler;
            Phone.Print("[message box] " + title + ": " + message + " [" + string.Join("] [", buttonsContent) + "]");
        }

        /// <summary>Closes the open box with the button at the index, or with none (-1) as the back key does.</summary>
        internal static void Close(int index)
        {
            var buttons = OpenButtons;
            OpenButtons = null;
            _closedHandler?.Invoke(new MessageBoxClosedEventArgs { ClickedButton = index < 0 ? null : buttons[index], ButtonIndex = index });
        }
    }
}
