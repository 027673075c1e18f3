/*
 * Loads the embedded font behind TypeScale.FontUri for tray drawing and builds an 11.25-point Font
 * from it. The font bytes are registered with both GDI and a GDI+ private collection. An
 * ArgumentException or ExternalException during loading releases whatever was set up and falls
 * back to Segoe UI Variable. Dispose frees the Font and then the shared unmanaged copy.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace SyvaVel
{
    internal sealed class TrayTypeface : IDisposable
    {
        private PrivateFontCollection fonts;
        private IntPtr data = IntPtr.Zero;
        private IntPtr gdiHandle = IntPtr.Zero;

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr data, uint length,
            IntPtr reserved, ref uint count);

        [DllImport("gdi32.dll")]
        private static extern bool RemoveFontMemResourceEx(IntPtr handle);

        internal Font Font { get; private set; }

        internal TrayTypeface()
        {
            try
            {
                using (Stream stream = Application.GetResourceStream(TypeScale.FontUri).Stream)
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    byte[] bytes = memory.ToArray();
                    // The bytes are copied to unmanaged memory because both registrations read
                    // from this block, so it must outlive them.
                    data = Marshal.AllocHGlobal(bytes.Length);
                    Marshal.Copy(bytes, 0, data, bytes.Length);
                    uint installed = 0;
                    gdiHandle = AddFontMemResourceEx(data, (uint)bytes.Length,
                        IntPtr.Zero, ref installed);
                    fonts = new PrivateFontCollection();
                    fonts.AddMemoryFont(data, bytes.Length);
                    FontFamily family = fonts.Families[0];
                    try { Font = new Font(family, 11.25f); }
                    finally { family.Dispose(); }
                }
            }
            catch (ArgumentException)
            {
                ReleasePrivate();
            }
            catch (ExternalException)
            {
                ReleasePrivate();
            }
            if (Font == null) Font = new Font("Segoe UI Variable", 11.25f);
        }

        /// <summary>
        /// Disposes the collection before releasing the GDI handle and the memory block it reads
        /// from. Each field is reset, so a second call, such as from Dispose after a failed load,
        /// does nothing.
        /// </summary>
        private void ReleasePrivate()
        {
            if (fonts != null) { fonts.Dispose(); fonts = null; }
            if (gdiHandle != IntPtr.Zero)
            {
                RemoveFontMemResourceEx(gdiHandle);
                gdiHandle = IntPtr.Zero;
            }
            if (data != IntPtr.Zero) { Marshal.FreeHGlobal(data); data = IntPtr.Zero; }
        }

        public void Dispose()
        {
            if (Font != null) { Font.Dispose(); Font = null; }
            ReleasePrivate();
        }
    }
}
