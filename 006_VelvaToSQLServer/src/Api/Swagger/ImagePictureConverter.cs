/*
 * Exposes one static helper that turns a System.Drawing image into an OLE IPictureDisp through the
 * conversion AxHost offers its subclasses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Api.Swagger
{
    internal class ImagePictureConverter : AxHost
    {
        private ImagePictureConverter() : base(String.Empty)
        {
        }

        public static stdole.IPictureDisp ToPictureDisp(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
