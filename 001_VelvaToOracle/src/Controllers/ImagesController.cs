/*
 * Turns a PDF into BMP files beside it and shrinks oversized bitmaps. ConvertPDFToBMP renders the
 * PDF with ImageMagick into a new GUID-named subfolder and passes each file found there to Resize.
 * It then moves the file next to the PDF, replacing any file with the same name, and removes the
 * emptied subfolder. Resize caps the longer side at 3000 pixels by drawing a scaled copy through
 * ResizeProportionallyBitmap and swapping it in for the original. Errors become a 500 response in
 * ConvertPDFToBMP but are only logged in Resize.
 */
using ImageMagick;
using VelvaTo.Core.Helpers;
using VelvaTo.Oracle.Interfaces;
using System;
using System.IO;
using System.Net;

namespace VelvaTo.Oracle.Controllers
{
    public class ImagesController
    {
        private ISmartApp SmartApp { get; set; }

        public ImagesController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// Converto il PDF in BMP tramite l'utilizzo di ImageMagick
        /// </summary>
        public SmartResponseObj ConvertPDFToBMP(string imagePath)
        {
            try
            {
                MagickReadSettings settings = new MagickReadSettings();
                // Renders at 300 dpi and fills page areas without content with white.
                settings.Density = new Density(300, 300);
                settings.BackgroundColor = MagickColor.FromRgb(255, 255, 255);

                // A GUID subfolder keeps this conversion's output apart from other files in the
                // PDF's folder, so the loop below touches only what was just written.
                string tempDirName = Path.GetDirectoryName(imagePath) + @"\" + Guid.NewGuid().ToString();

                if (!Directory.Exists(tempDirName))
                {
                    var dir = Directory.CreateDirectory(tempDirName);
                }

                using (var imagesCollection = new MagickImageCollection())
                {
                    imagesCollection.Read(imagePath, settings);
                    // The output name drops every ".pdf" (case-sensitive) and appends ".bmp":
                    // "scan.pdf" gives "scan.bmp", while "scan.PDF" gives "scan.PDF.bmp".
                    imagesCollection.Write(tempDirName + @"\" + Path.GetFileName(imagePath.ToString().Replace(".pdf", "")) + ".bmp");
                }

                DirectoryInfo dirInfo = new DirectoryInfo(tempDirName);

                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    Resize(file.FullName);

                    // Any existing file with the same name beside the PDF is deleted first,
                    // because File.Move throws when the destination exists.
                    if (File.Exists(Path.GetDirectoryName(imagePath) + @"\" + file.Name))
                    {
                        File.Delete(Path.GetDirectoryName(imagePath) + @"\" + file.Name);
                    }

                    File.Move(file.FullName, Path.GetDirectoryName(imagePath) + @"\" + file.Name);
                }

                if (Directory.Exists(tempDirName))
                {
                    // A non-recursive Directory.Delete needs an empty folder, and the loop has
                    // moved every file out.
                    Directory.Delete(tempDirName);
                }

                return new SmartResponseObj()
                {
                    Status = HttpStatusCode.OK,
                    Message = "Pdf convertito con successo!"
                };
            }
            catch (Exception ex)
            {
                // Failures carry the exception as the message.
                return new SmartResponseObj()
                {
                    Status = HttpStatusCode.InternalServerError,
                    Message = ex
                };
            }
        }

        public void Resize(string fullPath)
        {
            try
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(fullPath);

                if (image.Width <= 3000 && image.Height <= 3000)
                {
                    image.Dispose();
                    return;
                }

                string fileName = Path.GetFileName(fullPath);
                string fileDir = Path.GetDirectoryName(fullPath);

                double maxValue = 3000;
                double scalePercent = 0;

                // The scale comes from the longer side: 4000x2000 gives scalePercent 300000/4000 =
                // 75, so the copy is 3000x1500.
                if (image.Width >= image.Height)
                {
                    scalePercent = (maxValue * 100) / image.Width;
                }
                else
                {
                    scalePercent = (maxValue * 100) / image.Height;
                }

                string imageOutName = fileDir + @"\" + fileName + "_temp";

                // Rounded sizes pass through a string to int.Parse, and the copy is saved as BMP
                // under "<name>_temp" in the same folder.
                ResizeProportionallyBitmap(image, int.Parse(Math.Round(((scalePercent / 100) * image.Width), 0).ToString()), int.Parse(Math.Round(((scalePercent / 100) * image.Height), 0).ToString())).Save(imageOutName, System.Drawing.Imaging.ImageFormat.Bmp);

                // Image.FromFile keeps the file locked until disposal, so the source must be
                // disposed before it can be deleted and replaced.
                image.Dispose();

                if (File.Exists(imageOutName))
                {
                    File.Delete(fullPath);
                }

                File.Move(Path.Combine(fileDir, fileName + "_temp"), Path.Combine(fileDir, fileName));
            }
            catch (Exception ex)
            {
                // Failures are only logged, so ConvertPDFToBMP still moves the file at whatever
                // size it had.
                SmartApp.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns a new bitmap of exactly outWidth x outHeight holding the whole source at the
        /// source's resolution; the caller owns it.
        /// </summary>
        private static System.Drawing.Bitmap ResizeProportionallyBitmap(System.Drawing.Image source, int outWidth, int outHeight)
        {
            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, outWidth, outHeight);
            System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(outWidth, outHeight);

            destImage.SetResolution(source.HorizontalResolution, source.VerticalResolution);

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY mirrors pixels past the source edge during bicubic sampling,
                    // which avoids a faint border around the scaled image.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    graphics.DrawImage(source, destRect, 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
    }
}
