/*
 * Subclasses AxHost only to reach its protected GetIPictureDispFromPicture, converting an Image
 * into an OLE IPictureDisp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelvaTo.XD.Utilities
{
    class ImageConverter : AxHost
    {
        private ImageConverter() : base(String.Empty) { }

        public static stdole.IPictureDisp GetIPictureDispFromImage(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
