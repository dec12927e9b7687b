using System.Windows;
using System.Windows.Media;

namespace TorvoLix
{
    public static class Theme
    {
        /// <summary>
        /// 0 is Dark, 1 is Light: brushes for the system colour keys that the windows draw with.
        /// </summary>
        public static void SetTheme(int index)
        {
            bool dark = index == 0;
            var resources = Application.Current.Resources;
            resources[SystemColors.WindowBrushKey] = new SolidColorBrush(dark ? Color.FromRgb(0x2D, 0x2D, 0x30) : Colors.White);
            resources[SystemColors.WindowTextBrushKey] = new SolidColorBrush(dark ? Colors.WhiteSmoke : Colors.Black);
            resources[SystemColors.ControlBrushKey] = new SolidColorBrush(dark ? Color.FromRgb(0x3E, 0x3E, 0x42) : Color.FromRgb(0xF0, 0xF0, 0xF0));
            resources[SystemColors.ControlTextBrushKey] = new SolidColorBrush(dark ? Colors.WhiteSmoke : Colors.Black);
        }
    }
}
