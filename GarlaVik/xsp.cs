/*
 * Wraps fingerprint data objects from the DPUruNet SDK so that COM and script clients can read
 * them. XFmd wraps an Fmd and XFid wraps a Fid. Their properties forward to the wrapped object,
 * copy byte arrays into ArrayLists and turn enums into ints or strings. Both wrappers round-trip
 * through the SDK's XML serialization. XFid builds one XFiv wrapper per image view when it is
 * constructed. XFiv can render its raw grayscale image as a Base64 PNG, optionally scaled down.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using DPUruNet;

namespace GarlaVik
{
    #region Instantiable Classes

    //#############################################################################
    //BEGIN XFmd class 
    //#############################################################################
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("EF84894C-1C02-4ECD-8602-E64D85E97557")]
    public class XFmd : ObjectSafety, IXFmd
    {
        /// <summary>
        /// Leaves m_fmd null, so the forwarding properties fail until Fmd is assigned;
        /// DeserializeXml returns a new wrapper and does not fill this one.
        /// </summary>
        public XFmd()
        {
            //Do not Create. This is created in other methods below.
        }               

        public XFmd(Fmd fmd)
        {            
            this.m_fmd = fmd;
        }

        public string SerializeXml()
        {
            return Fmd.SerializeXml(this.m_fmd);
        }

        public XFmd DeserializeXml(string xml)
        {
            // Here Fmd resolves to the DPUruNet.Fmd type, because the property shares its type's
            // name, so this is the SDK's static parser. The current instance is left unchanged.
            return new XFmd(Fmd.DeserializeXml(xml));
        }

        private DPUruNet.Fmd m_fmd;
        public DPUruNet.Fmd Fmd
        {
            get { return m_fmd; }
            set { m_fmd = value; }
        }

        /// <summary>
        /// Each read copies the template bytes into a fresh ArrayList that script can enumerate;
        /// edits to that list never reach the wrapped Fmd.
        /// </summary>
        public ArrayList Bytes
        {
            get { return new ArrayList(m_fmd.Bytes); }
        }

        public int Format
        {
            // The SDK format enum is cast to its numeric value, because COM clients receive a
            // plain int.
            get { return (int)m_fmd.Format; }
        }

        public string Version
        {
            get { return m_fmd.Version; }
        }

        public int Width
        {
            get { return m_fmd.Width; }
        }

        public int ViewCount
        {
            get { return m_fmd.ViewCount; }
        }

        public int Height
        {
            get { return m_fmd.Height; }
        }

        public int CaptureEquipmentIds
        {
            get { return m_fmd.CaptureEquipmentIds; }
        }

        public int CaptureEquipmentComp
        {
            get { return m_fmd.CaptureEquipmentComp; }
        }

        /// <summary>
        /// AutoDual exposes this class's public members directly to COM, since it implements no
        /// interface of its own.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [Guid("36C6859B-8543-4DBF-9C37-24E30CB6CAFA")]
        public class XFmv : ObjectSafety
        {
            public XFmv(DPUruNet.Fmd.Fmv fmv) 
            { 
                m_fmv = fmv; 
            }

            private DPUruNet.Fmd.Fmv m_fmv;
            public DPUruNet.Fmd.Fmv Fmv
            {
                get { return m_fmv; }
                set { m_fmv = value; }
            }

            public ArrayList Bytes
            {
                get { return new ArrayList(m_fmv.Bytes); }
            }

            public int FingerPosition
            {
                get { return m_fmv.FingerPosition; }
            }

            public int MinutiaeCount
            {
                get { return m_fmv.MinutiaeCount; }
            }

            public int Quality
            {
                get { return m_fmv.Quality; }
            }

            public int ViewNumber
            {
                get { return m_fmv.ViewNumber; }
            }
        }
    }
    //#############################################################################
    //END XFmd class 
    //#############################################################################

    //#############################################################################
    //BEGIN XFid class 
    //#############################################################################
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B5FA0402-865A-4EBF-820A-85E5E3EB3579")]
    public class XFid : ObjectSafety, IXFid
    {
        private DPUruNet.Fid m_fid;
        /// <summary>
        /// Filled once by the Fid constructor; the Fid setter replaces m_fid only and leaves these
        /// view wrappers as they were.
        /// </summary>
        private ArrayList m_fivs;

        /// <summary>
        /// Both fields stay null, so Fivs returns null and the other properties fail until an
        /// instance comes from DeserializeXml or the Fid constructor.
        /// </summary>
        public XFid()
        {
            //Do not Create. This is created in other methods below.
        }

        public XFid(Fid fid)
        {
            m_fid = fid;

            // Wrappers are built eagerly, in the order of fid.Views, so repeated reads of Fivs
            // return the same objects.
            m_fivs = new ArrayList();
            foreach (Fid.Fiv v in fid.Views)
            {
                m_fivs.Add(new XFiv(v));
            }
        }

        public string SerializeXml()
        {
            return Fid.SerializeXml(this.m_fid);
        }

        public XFid DeserializeXml(string xml)
        {
            return new XFid(Fid.DeserializeXml(xml));
        }

        /// <summary>
        /// Returns the stored list itself, not a copy as Bytes does, so changes made by a caller
        /// persist.
        /// </summary>
        public ArrayList Fivs
        {
            get { return m_fivs; }
        }

        public DPUruNet.Fid Fid
        {
            get { return m_fid; }
            set { m_fid = value; }
        }

        public ArrayList Bytes
        {
            get { return new ArrayList(m_fid.Bytes); }
        }

        public int Format
        {
            get { return (int)m_fid.Format; }
        }

        public string Version
        {
            get { return m_fid.Version; }
        }

        public int CbeffId
        {
            get { return m_fid.CbeffId; }
        }

        public int Resolution
        {
            get { return m_fid.Resolution; }
        }

        public int AquisitionLevel
        {
            get { return m_fid.AquisitionLevel; }
        }

        public int Bpp
        {
            get { return m_fid.Bpp; }
        }

        public int CaptureDeviceId
        {
            get { return m_fid.CaptureDeviceId; }
        }

        public int Compression
        {
            get { return m_fid.Compression; }
        }

        public int FingerCount
        {
            get { return m_fid.FingerCount; }
        }

        public int ImageResolution
        {
            get { return m_fid.ImageResolution; }
        }

        public int ScaleUnits
        {
            get { return m_fid.ScaleUnits; }
        }

        public int ScanResolution
        {
            get { return m_fid.ScanResolution; }
        }


        [ClassInterface(ClassInterfaceType.AutoDual)]
        [Guid("9D324B94-0931-483C-90DA-2A25AF2D5848")]
        public class XFiv : ObjectSafety
        {
            private DPUruNet.Fid.Fiv m_fiv;

            public XFiv(DPUruNet.Fid.Fiv fiv)
            {
                m_fiv = fiv;
            }

            public DPUruNet.Fid.Fiv Fiv
            {
                get { return m_fiv; }
                set { m_fiv = value; }
            }

            public ArrayList Bytes
            {
                get { return new ArrayList(m_fiv.Bytes); }
            }

            public int Height
            {
                get { return m_fiv.Height; }
            }

            public int Width
            {
                get { return m_fiv.Width; }
            }

            public int Depth
            {
                get { return m_fiv.Depth; }
            }

            public int FingerPosition
            {
                get { return m_fiv.FingerPosition; }
            }

            public string ImpressionType
            {
                // The enum is turned into its name string for script callers.
                get { return m_fiv.ImpressionType.ToString(); }
            }

            public int ViewCount
            {
                get { return m_fiv.ViewCount; }
            }

            public int ViewNumber
            {
                get { return m_fiv.ViewNumber; }
            }

            /// <summary>
            /// Builds a bitmap from the raw view, encodes it as PNG and returns that as Base64.
            /// With sizeRatio 0.5, a 400x500 view yields a 200x250 PNG. The bitmap and the stream
            /// are both disposed before returning.
            /// </summary>
            public string Bitmap(double sizeRatio = 1) //100% by default. .5 to preview the fingerprint by 50% for example in the Base64 image.
            {
                using (var bitmap = CreateBitmap(m_fiv.RawImage, m_fiv.Width, m_fiv.Height, sizeRatio))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }

            private static Bitmap CreateBitmap(byte[] bytes, int width, int height, double sizeRatio)
            {
                // Turns 8-bit gray into 24-bit RGB by repeating each byte three times, so a gray
                // value of 128 becomes the pixel (128,128,128) and the buffer is three times as
                // long.
                byte[] rgbBytes = new byte[bytes.Length * 3];

                // The row copy below reads width*3 bytes per row, so bytes must hold at least
                // width*height values.
                for (int i = 0; i <= bytes.Length - 1; i++)
                {
                    rgbBytes[(i * 3)] = bytes[i];
                    rgbBytes[(i * 3) + 1] = bytes[i];
                    rgbBytes[(i * 3) + 2] = bytes[i];
                }
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                // Rows are copied one at a time because Stride is padded to a multiple of 4 bytes.
                // For a width of 3, a row holds 9 pixel bytes but Stride is 12. The source buffer
                // has no padding, so row i starts at i*width*3.
                for (int i = 0; i <= bmp.Height - 1; i++)
                {
                    IntPtr p = new IntPtr(data.Scan0.ToInt64() + data.Stride * i);
                    Marshal.Copy(rgbBytes, i * bmp.Width * 3, p, bmp.Width * 3);
                }

                // Unlocking must come before the bitmap is drawn from or saved.
                bmp.UnlockBits(data);

                // Any ratio of 1 or more returns the full-size image; the method never enlarges.
                if (sizeRatio >= 1) //Size Ratio 1 = Full Size, Size Ratio .5 = 50% size
                {
                    return bmp;
                }
                else
                {
                    // Convert.ToInt32 rounds to the nearest integer, with ties to even, so a width
                    // of 401 at 0.5 (200.5) becomes 200.
                    Bitmap bmpResized = new Bitmap(Convert.ToInt32(bmp.Width*sizeRatio), Convert.ToInt32(bmp.Height*sizeRatio));
                    using (Graphics graphics = Graphics.FromImage(bmpResized))
                    {
                        // The source is stretched into an area one pixel wider and taller than the
                        // target, so the extra column and row fall outside it.
                        graphics.DrawImage(bmp, 0, 0, bmpResized.Width + 1, bmpResized.Height + 1);
                    }
                    // Only the resized copy is returned, so the full-size bitmap is released here;
                    // the caller disposes the copy.
                    bmp.Dispose();
                    return bmpResized;
                }
            }
        }
    }
    //#############################################################################
    //END XFid class 
    //#############################################################################
    #endregion

}
