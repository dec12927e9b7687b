using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorvoLix
{
    public static class Helpers
    {
        /// <summary>
        /// Item1 is the value as a double when the name marks a number (b, f, i or u) and the text
        /// parses, otherwise the text unchanged; Item2 tells which. Item3 is true when the value
        /// suits the name's type: b and i whole numbers, u whole numbers from 0, f any number, and
        /// any text for other names.
        /// </summary>
        public static (object, bool, bool) ConvertToNum(string name, string value)
        {
            char type = string.IsNullOrEmpty(name) ? ' ' : name[0];
            if ("bfiu".IndexOf(type) == -1)
                return (value, false, true);
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return (value, false, false);
            bool whole = number == Math.Floor(number);
            bool valid = type == 'f' || (whole && (type != 'u' || number >= 0));
            return (number, true, valid);
        }

        public static ImageSource ToImageSource(Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// The text of the selected ComboBoxItem, or defaultValue when nothing is selected.
        /// </summary>
        public static string SelectedString(this ComboBox combo, string defaultValue)
        {
            return (combo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? defaultValue;
        }
    }
}
