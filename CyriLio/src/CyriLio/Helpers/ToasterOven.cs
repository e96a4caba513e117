/*
 * Shows a short toast message for the given duration through Acr.UserDialogs.
 */
using Acr.UserDialogs;

namespace CyriLio.Helpers;

public static class ToasterOven
{
    public static void Pop(string message, TimeSpan duration) => UserDialogs.Instance.Toast(message, duration);
}
