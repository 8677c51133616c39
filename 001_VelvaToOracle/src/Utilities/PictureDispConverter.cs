/*
 * Converts a System.Drawing Image into a COM IPictureDisp through AxHost's protected static
 * helper, which is reachable only by subclassing AxHost.
 */
using stdole;
using System.Drawing;
using System.Windows.Forms;

namespace VelvaTo.Oracle.Utilities
{
    internal class PictureDispConverter : AxHost
    {
        private PictureDispConverter() : base(string.Empty)
        {
        }

        public static IPictureDisp ToPictureDisp(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
