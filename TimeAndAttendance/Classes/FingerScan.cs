/*
 * Drives a fingerprint reader through the DPUruNet SDK. Construction takes the first attached
 * reader and opens it at cooperative priority. StartCaptureAsync registers the caller's callback,
 * checks the reader status and starts one asynchronous ANSI capture. The caller can check the
 * resulting CaptureResult with CheckCaptureResult and turn its raw grayscale pixels into a Bitmap
 * with CreateBitmap. CancelCaptureAndCloseReader disposes the reader and nulls it, after which
 * only the public setter can supply another.
 */
using DPUruNet;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TimeAndAttendance.Classes
{
    public class FingerScan
    {
        private Reader currentReader;
        private ReaderCollection _readers;

        public Reader CurrentReader { get => currentReader; set => currentReader = value; }

        public FingerScan()
        {
            setCurrentReader();
        }

        /// <summary>
        /// With no readers attached, CurrentReader stays null and nothing throws. An error whose
        /// message contains "Unable to load DLL" is swallowed, so a machine without the native SDK
        /// still gets an instance with no reader. Any other error is logged and rethrown.
        /// </summary>
        private void setCurrentReader()
        {
            try
            {
                _readers = ReaderCollection.GetReaders();

                if (_readers != null && _readers.Count > 0)
                {
                    CurrentReader = _readers[0];
                }

                if (CurrentReader != null)
                {
                    OpenReader();
                }
            }
            catch (Exception ex)
            {
                if (!ex.Message.ToLower().Contains("Unable to load DLL".ToLower()))
                {
                    Logger.WriteLog("Could Not set current reader for time and attendance", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns true whenever it does not throw, including when no reader is set.
        /// </summary>
        public bool OpenReader()
        {
            try
            {
                if (currentReader != null)
                {
                    currentReader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not OpenReader for time and attendance", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// The handler is added on every call. Repeated calls on the same reader register it again,
        /// and it then fires once per registration. Returns false when there is no reader or when
        /// starting the capture fails.
        /// </summary>
        public bool StartCaptureAsync(Reader.CaptureCallback OnCaptured)
        {
            try
            {
                if (currentReader == null)
                {
                    return false;
                }

                currentReader.On_Captured += OnCaptured;

                if (!CaptureFingerAsync())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not StartCaptureAsync for time and attendance", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Errors, including status errors and a null reader, are logged, shown in a message box
        /// and turned into false. Only DP_FAILURE and DP_DEVICE_FAILURE count as failed; any other
        /// result code returns true. The capture uses the first resolution the reader reports.
        /// </summary>
        public bool CaptureFingerAsync()
        {
            try
            {
                GetStatus();

                Constants.ResultCode captureResult = currentReader.CaptureAsync(Constants.Formats.Fid.ANSI, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, currentReader.Capabilities.Resolutions[0]);

                if (captureResult == Constants.ResultCode.DP_FAILURE ||
                    captureResult == Constants.ResultCode.DP_DEVICE_FAILURE
                   )
                {
                    throw new Exception(captureResult.ToString());
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not StartCaptureAsync for time and attendance", ex);
                MessageBox.Show("Error:  " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A busy reader only causes one 50 ms pause, with no recheck. A reader that needs
        /// calibration is calibrated. Any other status except ready throws.
        /// </summary>
        public void GetStatus()
        {
            try
            {
                currentReader.GetStatus();

                if (currentReader.Status.Status == Constants.ReaderStatuses.DP_STATUS_BUSY)
                {
                    System.Threading.Thread.Sleep(50);
                }
                else if (currentReader.Status.Status == Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION)
                {
                    currentReader.Calibrate();
                }
                else if (currentReader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY)
                {
                    throw new Exception("Reader Status - " + currentReader.Status.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not GetStatus for time and attendance", ex);
                throw ex;
            }
        }

        /// <summary>
        /// True only when data is present and the result code is success. A non-success code or a
        /// bad quality is thrown and caught here just to be logged, then returns false. A
        /// successful code with no data and cancelled quality returns false without logging.
        /// </summary>
        public bool CheckCaptureResult(CaptureResult captureResult)
        {
            try
            {
                if (captureResult.Data == null || captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    if (captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    {
                        throw new Exception(captureResult.ResultCode.ToString());
                    }

                    if ((captureResult.Quality != Constants.CaptureQuality.DP_QUALITY_CANCELED))
                    {
                        throw new Exception("Quality - " + captureResult.Quality.ToString());
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not CheckCaptureResult for time and attendance", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels any pending capture before disposing, then nulls the reader so later calls see
        /// no reader.
        /// </summary>
        public void CancelCaptureAndCloseReader(Reader.CaptureCallback OnCaptured)
        {
            try
            {
                if (currentReader != null)
                {
                    currentReader.CancelCapture();
                    currentReader.Dispose();
                    CurrentReader = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Could Not CancelCaptureAndCloseReader for time and attendance", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Expects one 8-bit gray value per pixel, width times height of them, row by row. Each
        /// value is written three times as B, G and R, so {10, 200} for a 2x1 image becomes
        /// {10,10,10,200,200,200}. Rows are copied one at a time because GDI+ pads Stride to a
        /// multiple of 4 bytes. Row i therefore starts at Scan0 + Stride*i, not at i*width*3.
        /// </summary>
        public Bitmap CreateBitmap(byte[] bytes, int width, int height)
        {
            byte[] rgbBytes = new byte[bytes.Length * 3];

            for (int i = 0; i <= bytes.Length - 1; i++)
            {
                rgbBytes[(i * 3)] = bytes[i];
                rgbBytes[(i * 3) + 1] = bytes[i];
                rgbBytes[(i * 3) + 2] = bytes[i];
            }
            Bitmap img = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            var data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            for (int i = 0; i <= img.Height - 1; i++)
            {
                IntPtr p = new IntPtr(data.Scan0.ToInt64() + data.Stride * i);
                System.Runtime.InteropServices.Marshal.Copy(rgbBytes, i * img.Width * 3, p, img.Width * 3);
            }

            img.UnlockBits(data);
            return img;
        }
    }
}
