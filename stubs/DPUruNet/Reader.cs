// Stand-in for the fingerprint reader (a USB device) of the SDK DPUruNet. The reader is an image file:
// the environment variable DPURUNET_FINGER names a greyscale PNG. A capture waits until that file
// exists, reads it as the finger's image and deletes it, as a finger is lifted after a scan.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

namespace DPUruNet
{
    public class ReaderCollection : List<Reader>, IDisposable
    {
        /// <summary>One reader when DPURUNET_FINGER is set, none when it is not.</summary>
        public static ReaderCollection GetReaders()
        {
            var readers = new ReaderCollection();
            string path = Environment.GetEnvironmentVariable("DPURUNET_FINGER");
            if (!string.IsNullOrEmpty(path))
            {
                readers.Add(new Reader(path));
            }
            return readers;
        }

        public void Dispose()
        {
            ForEach(reader => reader.Dispose());
        }
    }

    public class Reader : IDisposable
    {
        public delegate void CaptureCallback(CaptureResult result);

        public event CaptureCallback On_Captured;

        private readonly string _path;
        private volatile bool _canceled;
        private volatile bool _capturing;

        public Reader(string path)
        {
            _path = path;
            Description = new ReaderDescription { Name = path, SerialNumber = Path.GetFileName(path) };
        }

        public ReaderStatus Status { get; } = new ReaderStatus();
        public ReaderDescription Description { get; }
        public ReaderCapabilities Capabilities { get; } = new ReaderCapabilities();

        /// <summary>
        /// Open, Calibrate, Reset and the streaming calls do nothing and return DP_SUCCESS. The
        /// SDK's versions act on the USB device and can report failures such as a busy or missing
        /// reader.
        /// </summary>
        public Constants.ResultCode Open(Constants.CapturePriority priority) => Constants.ResultCode.DP_SUCCESS;
        public Constants.ResultCode Calibrate() => Constants.ResultCode.DP_SUCCESS;
        public Constants.ResultCode Reset() => Constants.ResultCode.DP_SUCCESS;
        public Constants.ResultCode StartStreaming() => Constants.ResultCode.DP_SUCCESS;
        public Constants.ResultCode StopStreaming() => Constants.ResultCode.DP_SUCCESS;

        public Constants.ResultCode GetStatus()
        {
            Status.Status = _capturing ? Constants.ReaderStatuses.DP_STATUS_BUSY : Constants.ReaderStatuses.DP_STATUS_READY;
            Status.FingerDetected = File.Exists(_path) ? 1 : 0;
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode CancelCapture()
        {
            _canceled = true;
            return Constants.ResultCode.DP_SUCCESS;
        }

        public void Dispose()
        {
            // Dispose only ends a pending capture, while the SDK's Dispose also releases the
            // device.
            _canceled = true;
        }

        /// <summary>Waits on a background thread for the finger, then raises On_Captured.</summary>
        public Constants.ResultCode CaptureAsync(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution)
        {
            // The processing argument is ignored here and in Capture and GetStreamImage. The image
            // is the file's grey levels as they are, with none of the SDK's image processing
            // applied.
            if (_capturing)
                return Constants.ResultCode.DP_DEVICE_BUSY;

            _capturing = true;
            _canceled = false;
            new Thread(() =>
            {
                CaptureResult result = WaitForFinger(format, resolution, -1);
                _capturing = false;
                if (result.Quality != Constants.CaptureQuality.DP_QUALITY_CANCELED)
                    On_Captured?.Invoke(result);
            }) { IsBackground = true }.Start();
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>Waits for the finger at most timeout milliseconds (-1: no limit).</summary>
        public CaptureResult Capture(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int timeout, int resolution)
        {
            _canceled = false;
            return WaitForFinger(format, resolution, timeout);
        }

        /// <summary>The finger on the reader now, left in place; no data when there is none.</summary>
        public CaptureResult GetStreamImage(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution)
        {
            Fid fid = File.Exists(_path) ? ReadImage(format, resolution) : null;
            return new CaptureResult(Constants.ResultCode.DP_SUCCESS, fid == null ? Constants.CaptureQuality.DP_QUALITY_NO_FINGER : Constants.CaptureQuality.DP_QUALITY_GOOD, 0, fid);
        }

        private CaptureResult WaitForFinger(Constants.Formats.Fid format, int resolution, int timeout)
        {
            DateTime until = timeout < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(timeout);
            while (!_canceled && DateTime.Now < until)
            {
                Fid fid = File.Exists(_path) ? ReadImage(format, resolution) : null;
                if (fid != null)
                {
                    File.Delete(_path);
                    return new CaptureResult(Constants.ResultCode.DP_SUCCESS, Constants.CaptureQuality.DP_QUALITY_GOOD, 0, fid);
                }
                Thread.Sleep(50);
            }
            return new CaptureResult(Constants.ResultCode.DP_SUCCESS, _canceled ? Constants.CaptureQuality.DP_QUALITY_CANCELED : Constants.CaptureQuality.DP_QUALITY_TIMED_OUT, 0, null);
        }

        /// <summary>The image's grey levels, or null while the file is still being written.</summary>
        private Fid ReadImage(Constants.Formats.Fid format, int resolution)
        {
            try
            {
                using (var image = new Bitmap(new MemoryStream(File.ReadAllBytes(_path))))
                {
                    byte[] raw = new byte[image.Width * image.Height];
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            Color pixel = image.GetPixel(x, y);
                            raw[y * image.Width + x] = (byte)((pixel.R + pixel.G + pixel.B) / 3);
                        }
                    }
                    return new Fid(format, resolution, image.Width, image.Height, raw);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public class ReaderStatus
        {
            public Constants.ReaderStatuses Status { get; set; }
            public int FingerDetected { get; set; }
            public string VendorData { get; set; } = string.Empty;
        }

        public class ReaderDescription
        {
            public string Name { get; set; }
            public string SerialNumber { get; set; }
            public Constants.ReaderModality Modality { get; set; } = Constants.ReaderModality.DP_RM_AREA_SENSOR;
            public Constants.ReaderTechnology Technology { get; set; } = Constants.ReaderTechnology.DP_RT_OPTICAL;
            public ReaderId Id { get; } = new ReaderId();
            public ReaderVersion Version { get; } = new ReaderVersion();
        }

        public class ReaderId
        {
            public string VendorName { get; set; } = "Image file";
            public int VendorId { get; set; }
            public string ProductName { get; set; } = "Fingerprint reader stand-in";
            public int ProductId { get; set; }
        }

        public class ReaderVersion
        {
            public string FirmwareVersion { get; set; } = "1.0.0";
            public string HardwareVersion { get; set; } = "1.0.0";
        }

        public class ReaderCapabilities
        {
            public bool CanCapture { get; set; } = true;
            public bool CanStream { get; set; } = true;
            public bool ExtractFeatures { get; set; }
            public bool CanMatch { get; set; }
            public bool CanIdentify { get; set; }
            public bool HasFingerprintStorage { get; set; }
            public bool HasPowerManagement { get; set; }
            public bool HasCalibration { get; set; }
            public bool PIVCompliant { get; set; }
            public int[] Resolutions { get; set; } = { 500 };
            public int IndicatorType { get; set; }
        }
    }
}
