/*
 * Turns entries in the assembly's embedded resource table into WPF cursors, image sources and
 * Image controls. A single ResourceManager created in the constructor serves every lookup. Cursors
 * and image sources are looked up for the current UI culture. The Image overloads use the default
 * lookup, make one colour transparent and copy the GDI bitmap into a BitmapSource.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using MWin = System.Windows;
using MIn = System.Windows.Input;
using MCont = System.Windows.Controls;
using MMed = System.Windows.Media;
using MMedImg = System.Windows.Media.Imaging;

namespace XamlView
{
    class ResourcesWPF
    {
        internal ResourcesWPF()
        {
            m_resourceManager = new ResourceManager("XamlView.Properties.Resources", typeof(ResourcesWPF).Assembly);
        }

        public MIn.Cursor GetCursor(string name)
        {
            // The resource must be stored as a byte array of cursor file data. A missing entry or
            // one of another type makes this line or the stream constructor throw.
            byte[] bytes = (byte[])m_resourceManager.GetObject(name, System.Threading.Thread.CurrentThread.CurrentUICulture);
            System.IO.MemoryStream s = new System.IO.MemoryStream(bytes);
            MIn.Cursor cur = new System.Windows.Input.Cursor(s);
            return cur;
        }

        public MMed.ImageSource GetImageSource(string name)
        {
            // Image resources come as streams, byte arrays or bitmaps; the last two are read
            // through a memory stream.
            object resource = m_resourceManager.GetObject(name, System.Threading.Thread.CurrentThread.CurrentUICulture);
            // A stream resource is used as it is. For other types, bytes holds null unless one of
            // the branches below fills it.
            System.IO.Stream bytes = resource as System.IO.Stream;
            if (resource is byte[])
            {
                bytes = new System.IO.MemoryStream((byte[])resource);
            }
            else if (resource is Bitmap)
            {
                bytes = new System.IO.MemoryStream();
                ((Bitmap)resource).Save(bytes, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds after Save so the BitmapImage reads the PNG data from its start.
                bytes.Position = 0;
            }
            MMedImg.BitmapImage img = new MMedImg.BitmapImage();
            img.BeginInit();
            img.StreamSource = bytes;
            img.EndInit();

            // Freezing makes the image read-only so it can be shared across threads.
            img.Freeze();

            return img;
        }

        public MCont.Image GetImage(string name)
        {
            // White is the colour made transparent by default.
            return GetImage(name, System.Drawing.Color.White);
        }

        public MCont.Image GetImage(string name, System.Drawing.Color transparentColor)
        {
            System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)m_resourceManager.GetObject(name);
            // The bitmap returned by the resource manager is changed in place before conversion.
            bmp.MakeTransparent(transparentColor);
            IntPtr handle = bmp.GetHbitmap();

            MWin.Int32Rect rect = new MWin.Int32Rect(0, 0, bmp.Width, bmp.Height);
            MMedImg.BitmapSource bitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, rect, MMedImg.BitmapSizeOptions.FromEmptyOptions());
            // The BitmapSource holds its own copy, so the GDI handle and bitmap are released.
            DeleteObject(handle);
            bmp.Dispose();

            MCont.Image img = new MCont.Image();
            img.Source = bitmap;
            img.Stretch = System.Windows.Media.Stretch.None;

            return img;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Set once in the constructor and used by every lookup.
        /// </summary>
        private ResourceManager m_resourceManager;
    }
} // End of namespace
