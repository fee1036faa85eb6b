/*
 * Loads images from files or embedded resources, converting icons to bitmaps, and passes each one
 * through Resize to reach a requested width and/or height. When only one dimension is given, the
 * other is derived so the aspect ratio is kept. The file loaders dispose the unscaled original
 * once a new bitmap replaces it.
 */
using LicenseManager.Properties;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LicenseManager
{
    public class IconHandler
    {
        public static readonly string SPECTRONAUT_ICO_KEY = "Spectronaut";
        public static readonly string SPECTRODIVE_ICO_KEY = "SpectroDive";


        public static Image getIcon(string path, int? width, int? height)
        {
            using (Icon icon = new Icon(path))
            {
                Image bmp = icon.ToBitmap();
                Image img = Resize(bmp, width, height);
                // Resize hands back the same object when no scaling happens, so disposing only
                // when they differ keeps the returned image alive.
                if (img != bmp)
                    bmp.Dispose();
                return img;
            }
        }

        public static Image getImageFromResource(String name, int? width = null, int? height = null)
        {
            var obj = Resources.ResourceManager.GetObject(name);
            return Resize((Bitmap)obj, width, height);
        }

        public static Image getIconFromResourceAsImage(String name, int width = 0)
        {
            // Spaces are stripped before the lookup, so "Spectro Dive" finds the key
            // "SpectroDive".
            name = name.Replace(" ", "");
            Icon icon = getIconFromResource(name);

            if (icon != null)
            {
                if (width > 0)
                {
                    // Passing width for both sides gives a square result whatever the icon's
                    // proportions.
                    return Resize(icon.ToBitmap(), width, width);
                }

                return icon.ToBitmap();
            }

            return null;


        }

        public static Icon getIconFromResource(String name)
        {
            return (Icon)Resources.ResourceManager.GetObject(name);
        }

        public static Image getImage(string path, int? width, int? height)
        {
            Image img = Image.FromFile(path);

            Image resized = Resize(img, width, height);
            if (resized != img)
                img.Dispose();
            return resized;
        }

        public static Image Resize(Image img, int? width, int? height)
        {
            if (img != null && (width.HasValue || height.HasValue))
            {
                int imgW = img.Width;
                int imgH = img.Height;

                // If every requested dimension already matches, the original instance is returned
                // unchanged.
                if ((width.HasValue && width != imgW) || (height.HasValue && height != imgH))
                {
                    // For a 200x100 image with only height 50 requested, w = 200 * (50 / 100) =
                    // 100.
                    int w = width ?? (int)(imgW * ((double)height.Value / imgH));
                    int h = height ?? (int)(imgH * ((double)width.Value / imgW));

                    Bitmap newImg = new Bitmap(w, h);
                    Graphics gr = Graphics.FromImage(newImg);
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gr.DrawImage(img, 0, 0, w, h);
                    gr.Dispose();
                    img = newImg;
                }

            }
            return img;
        }
    }
}
