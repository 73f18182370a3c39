// Stand-in for the Windows Phone 8 SDK's System.Windows.MessageBox, MessageBoxButton and
// MessageBoxResult: the box is printed ("[MessageBox] caption: text") and logged in PhoneLog instead
// of shown; it answers OK, or for an OK/Cancel box the answer the shell or a test set in Answer.
using System;
using WindowsPhone;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        private static volatile int _answer = (int)MessageBoxResult.OK;

        /// <summary>
        /// What an OK/Cancel box answers (OK unless set).
        /// </summary>
        public static MessageBoxResult Answer
        {
            get { return (MessageBoxResult)_answer; }
            set { _answer = (int)value; }
        }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneLog.Write("MessageBox", string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText);
            return button == MessageBoxButton.OKCancel ? Answer : MessageBoxResult.OK;
        }
    }
}
