/*
 * Puts the given text on the clipboard, replacing what was there.
 */
using System.Windows;

namespace TorvoLix
{
    public static class CopyHelper
    {
        public static void Copy(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
