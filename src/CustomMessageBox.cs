/*
 * Shows a WPF message box that stays in front by showing and focusing the given window and then
 * passing it as the box's owner, with an asterisk icon; the shorter overloads supply an empty
 * title and an OK button.
 */
namespace FenroRex
{
    using System;
    using System.Windows;

    // Summary:
    //     This class shows a custom message box which is always on the TOP
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(Window topmostForm, String message)
        {
            return CustomMessageBox.Show(topmostForm, message, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window topmostForm, String message, string title)
        {
            return CustomMessageBox.Show(topmostForm, message, title, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window topmostForm, String message, string title, MessageBoxButton buttons)
        {
            topmostForm.Show();
            topmostForm.Focus();

            return MessageBox.Show(topmostForm, message, title, buttons, MessageBoxImage.Asterisk);
        }
    }
}
