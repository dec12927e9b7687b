using System.Drawing;

namespace TorvoLix.Properties
{
    /// <summary>
    /// The icons embedded from the Resources folder. The files are blank placeholders: the games'
    /// art is not part of the project.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Fallout4Launcher_246 => GetIcon("Fallout4Launcher_246.ico");

        internal static Icon starfield64 => GetIcon("starfield64.ico");

        private static Icon GetIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("TorvoLix.Resources." + name))
                return new Icon(stream);
        }
    }
}
