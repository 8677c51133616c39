using System.Drawing;
using System.Reflection;

namespace Api.Swagger
{
    /// <summary>
    /// Icons of the app's forms. The icon images are not in the tree, so both give the icon of the
    /// running program.
    /// </summary>
    internal class LocalizedResources
    {
        internal static Icon sage_16x16 => ProgramIcon();

        internal static Icon sd_ico => ProgramIcon();

        private static Icon ProgramIcon()
        {
            return Icon.ExtractAssociatedIcon((Assembly.GetEntryAssembly() ?? typeof(LocalizedResources).Assembly).Location);
        }
    }
}
