/*
 * Walks a folder tree and writes a preview image next to each drawing file. It passes size, format
 * and background colour through unchanged to SavePreviewImage. A missing input folder makes the
 * method return without doing anything.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
namespace AceMgdUtils
{
    public partial class PreviewUtils
    {
        private static string _bmpExt = "bmp";
        private static string _pngExt = "png";
        private static string _jpgExt = "jpg";
        private static string _tifExt = "tif";
        public static void SavePreviewImagesRecursively(string inputDir, ValueType size, ImageFormatType imgType, ValueType backgroundColor)
        {
            if (!System.IO.Directory.Exists(inputDir))
                return;
            // AllDirectories includes every subfolder, and files are handled one at a time as the
            // enumeration yields them.
            foreach (String dwgName in System.IO.Directory.EnumerateFiles(inputDir, "*.dwg", System.IO.SearchOption.AllDirectories))
            {
                string imgPath = null;
                // Removing the last three characters keeps the dot, so a\b.dwg with kPNG becomes
                // a\b. and then a\b.png.
                imgPath = dwgName.Substring(0, dwgName.Length - 3);
                switch (imgType)
                {
                    case ImageFormatType.kPNG:
                        imgPath += _pngExt;
                        break;

                    case ImageFormatType.kBMP:
                        imgPath += _bmpExt;
                        break;

                    case ImageFormatType.kTIF:
                        imgPath += _tifExt;
                        break;

                    // Any format other than PNG, BMP or TIF, JPG included, gets the jpg extension.
                    default:
                        imgPath += _jpgExt;
                        break;
                }

                //get the preview image from the dwg
                SavePreviewImage(dwgName, imgPath, size, imgType, backgroundColor);

            }
        }
    }
}
