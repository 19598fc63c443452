/*
 * Turns a list of image files into one PDF with PdfSharp: each image is loaded, given a page of
 * exactly its size in points and drawn at the origin to fill it, and the document is saved once
 * after the last image.
 */
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ExamManager
{
    public static class GlobalFunction
    {
        /// <summary>
        /// Writes one PDF page per image, each page the size of its image.
        /// </summary>
        public static void ConvertJPG2PDF(List<string> files, string pdf)
        {
            using (PdfDocument document = new PdfDocument())
            {
                foreach (string file in files)
                {
                    using (XImage image = XImage.FromFile(file))
                    {
                        PdfPage page = document.AddPage();
                        page.Width = XUnit.FromPoint(image.PointWidth);
                        page.Height = XUnit.FromPoint(image.PointHeight);
                        using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        {
                            gfx.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
                        }
                    }
                }
                // Saving comes only after every image has been drawn, so an image that fails to
                // load throws before this line and no PDF is written.
                document.Save(pdf);
            }
        }
    }
}
