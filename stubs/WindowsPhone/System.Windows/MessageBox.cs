// Stand-in for the Windows Phone 8 SDK's System.Windows.MessageBox and MessageBoxResult: the box is
// printed ("[MessageBox] text") and logged in PhoneLog instead of shown; it answers OK.
using System;
using WindowsPhone;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            PhoneLog.Write("MessageBox", messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
