/*
 * Serves the embedded icons by manifest resource name. Each property read opens the stream again
 * and builds a new Icon.
 */
using System.Drawing;

namespace VelvaTo.SQLite.Properties
{
    /// <summary>
    /// The icons embedded in this assembly.
    /// </summary>
    internal static class Resources
    {
        internal static Icon sage_16x16 => Load("sage_16x16.ico");
        internal static Icon sd_ico => Load("sd_ico.ico");

        private static Icon Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("VelvaTo.SQLite.Properties." + name))
                return new Icon(stream);
        }
    }
}
