/*
 * Turns a PDF into BMP files beside the source and caps each image's size. ConvertPDFToBMP
 * rasterises the PDF with Magick.NET at 300 DPI on white into a fresh GUID-named subfolder. It
 * runs Resize on every file written there, moves each one up beside the PDF, replacing any file
 * with the same name, and then deletes the emptied subfolder. Resize uses GDI+ through ResizeImage
 * to scale an image down so its longer side is 3000 pixels, and overwrites the file in place.
 * Conversion errors come back as a 500 SmartResponseObj, while Resize errors are only logged.
 */
using ImageMagick;
using VelvaTo.Core.Helpers;
using VelvaTo.SQLServer.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;

namespace VelvaTo.SQLServer.Controllers
{
    public class ImagesController
    {
        private readonly ISmartApp SmartApp;
        public ImagesController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public SmartResponseObj ConvertPDFToBMP(string imagePath)
        {
            try
            {
                MagickReadSettings settings = new MagickReadSettings();
                settings.Density = new Density(300, 300);
                settings.BackgroundColor = MagickColor.FromRgb(255, 255, 255);

                // A GUID subfolder isolates this run's output, so the loop below moves only files
                // produced here.
                string temporary_folder = Path.GetDirectoryName(imagePath) + "\\" + Guid.NewGuid().ToString();

                if (!Directory.Exists(temporary_folder))
                {
                    DirectoryInfo folder = Directory.CreateDirectory(temporary_folder);
                }

                using (MagickImageCollection images = new MagickImageCollection())
                {
                    images.Read(imagePath, settings);

                    // Replace strips only a lowercase ".pdf", so "a.pdf" becomes "a.bmp" while
                    // "a.PDF" becomes "a.PDF.bmp".
                    images.Write(temporary_folder + "\\" + Path.GetFileName(imagePath.ToString().Replace(".pdf", "")) + ".bmp");
                }

                foreach (FileInfo bmp_file in new DirectoryInfo(temporary_folder).GetFiles())
                {
                    Resize(bmp_file.FullName);

                    // A file with the same name beside the PDF is deleted first because File.Move
                    // does not overwrite an existing destination.
                    if (File.Exists(Path.GetDirectoryName(imagePath) + "\\" + bmp_file.Name))
                    {
                        File.Delete(Path.GetDirectoryName(imagePath) + "\\" + bmp_file.Name);
                    }
                    File.Move(bmp_file.FullName, Path.GetDirectoryName(imagePath) + "\\" + bmp_file.Name);
                }

                if (Directory.Exists(temporary_folder))
                {
                    // A non-recursive Directory.Delete needs the folder to be empty, which holds
                    // once every file has been moved out.
                    Directory.Delete(temporary_folder);
                }
                return new SmartResponseObj { Status = HttpStatusCode.OK, Message = "Writing Completed" };
            }
            catch (Exception exc)
            {
                // The exception object travels in Message.
                return new SmartResponseObj { Status = HttpStatusCode.InternalServerError, Message = exc };
            }
        }

        public void Resize(string fullPath)
        {
            try
            {
                Image image = Image.FromFile(fullPath);

                // Images within 3000x3000 are left unchanged. The handle is disposed so the file
                // is not held open.
                if (image.Width <= 3000 && image.Height <= 3000)
                {
                    image.Dispose();
                    return;
                }

                string fileName = Path.GetFileName(fullPath);
                string directory = Path.GetDirectoryName(fullPath);

                double maxInternalResolution = 3000;

                double resizePercentage = 0;

                // The longer side sets the scale. A 6000x4000 image gives 3000*100/6000 = 50%, so
                // it becomes 3000x2000. A 2000x4500 image gives about 66.67%, so it becomes
                // 1333x3000.
                if (image.Width >= image.Height)
                {
                    resizePercentage = ((maxInternalResolution * 100) / image.Width);
                }
                else
                {
                    resizePercentage = ((maxInternalResolution * 100) / image.Height);
                }

                string outputFile = directory + "\\red-" + fileName + ".bmp";
                // The rounded double passes through ToString and int.Parse to become a pixel size.
                // The bitmap is saved under a prefixed name because the source file is still open
                // and cannot be overwritten yet.
                ResizeImage(image, int.Parse(Math.Round((resizePercentage / 100) * image.Width, 0).ToString()), int.Parse(Math.Round((resizePercentage / 100) * image.Height, 0).ToString())).Save(outputFile, System.Drawing.Imaging.ImageFormat.Bmp);

                // The source must be disposed before its file can be deleted and replaced below.
                image.Dispose();

                // The original is deleted only once the resized file exists, and the resized file
                // then takes over the original path.
                if (File.Exists(outputFile))
                {
                    File.Delete(fullPath);
                }
                File.Move(outputFile, fullPath);
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so ConvertPDFToBMP goes on to its next step.
                SmartApp.Logger.Error(exc);
            }
        }

        /// <summary>
        /// Draws the whole source onto a new bitmap of the given size and keeps the source's DPI.
        /// SourceCopy replaces pixels rather than blending them. TileFlipXY stops the edges from
        /// fading when bicubic sampling reads past the border. The returned bitmap belongs to the
        /// caller.
        /// </summary>
        private static Bitmap ResizeImage(Image sourceImage, int width, int height)
        {
            Rectangle targetArea = new Rectangle(0, 0, width, height);
            Bitmap resized = new Bitmap(width, height);

            resized.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);

            using (Graphics canvas = Graphics.FromImage(resized))
            {
                canvas.CompositingMode = CompositingMode.SourceCopy;
                canvas.CompositingQuality = CompositingQuality.HighQuality;
                canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
                canvas.SmoothingMode = SmoothingMode.HighQuality;
                canvas.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    canvas.DrawImage(sourceImage, targetArea, 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel, attributes);
                }
            }

            return resized;
        }
    }
}
