// Stand-in for the data types of the fingerprint reader's SDK (DPUruNet): fingerprint images (Fid),
// templates (Fmd), their XML and bytes, and the results the SDK's calls return.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace DPUruNet
{
    public class DataResult<T>
    {
        public DataResult(Constants.ResultCode resultCode, T data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public Constants.ResultCode ResultCode { get; }
        public T Data { get; }
    }

    public class CaptureResult : DataResult<Fid>
    {
        public CaptureResult(Constants.ResultCode resultCode, Constants.CaptureQuality quality, int score, Fid data) : base(resultCode, data)
        {
            Quality = quality;
            Score = score;
        }

        public Constants.CaptureQuality Quality { get; }
        public int Score { get; }
    }

    public class CompareResult
    {
        public CompareResult(Constants.ResultCode resultCode, int score)
        {
            ResultCode = resultCode;
            Score = score;
        }

        public Constants.ResultCode ResultCode { get; }
        public int Score { get; }
    }

    public class IdentifyResult
    {
        public IdentifyResult(Constants.ResultCode resultCode, int[][] indexes)
        {
            ResultCode = resultCode;
            Indexes = indexes;
        }

        public Constants.ResultCode ResultCode { get; }

        /// <summary>Each entry is { index of the matching template, index of its view }.</summary>
        public int[][] Indexes { get; }
    }

    /// <summary>A fingerprint image with one 8-bit greyscale view.</summary>
    public class Fid
    {
        public Fid(Constants.Formats.Fid format, int resolution, int width, int height, byte[] rawImage)
        {
            Format = format;
            Resolution = resolution;
            Views = new List<Fiv> { new Fiv(width, height, rawImage) };
        }

        public Constants.Formats.Fid Format { get; }
        public int Resolution { get; }
        public List<Fiv> Views { get; }
        public string Version => "1.0.0";
        public int CbeffId => 0;
        public int AquisitionLevel => 0;
        public int Bpp => 8;
        public int CaptureDeviceId => 0;
        public int Compression => 0;
        public int FingerCount => Views.Count;
        public int ImageResolution => Resolution;
        public int ScaleUnits => 1;
        public int ScanResolution => Resolution;

        /// <summary>Format, resolution, width, height, then the pixels.</summary>
        public byte[] Bytes
        {
            // This layout is this stub's own: int header fields, a length, then the pixels. The
            // SDK's ANSI and ISO Fid bytes follow the standard finger image records instead, so
            // bytes made by one are not read by the other.
            get { return Binary.Write(new[] { (int)Format, Resolution, Views[0].Width, Views[0].Height }, Views[0].RawImage); }
        }

        internal static Fid FromBytes(byte[] bytes, Constants.Formats.Fid? format)
        {
            int[] header;
            byte[] raw = Binary.Read(bytes, 4, out header);
            return new Fid(format ?? (Constants.Formats.Fid)header[0], header[1], header[2], header[3], raw);
        }

        public static string SerializeXml(Fid fid)
        {
            return Binary.ToXml("Fid", fid.Bytes);
        }

        public static Fid DeserializeXml(string xml)
        {
            return FromBytes(Binary.FromXml(xml), null);
        }

        public class Fiv
        {
            public Fiv(int width, int height, byte[] rawImage)
            {
                Width = width;
                Height = height;
                RawImage = rawImage;
            }

            public int Width { get; }
            public int Height { get; }
            public byte[] RawImage { get; }
            public byte[] Bytes => RawImage;
            public int Depth => 8;
            public int FingerPosition => 0;
            public int ImpressionType => 0;
            public int ViewCount => 1;
            public int ViewNumber => 0;
        }
    }

    /// <summary>A fingerprint template: a coarse grid of the image's mean intensities.</summary>
    public class Fmd
    {
        public Fmd(Constants.Formats.Fmd format, int width, int height, byte[] template)
        {
            Format = format;
            Width = width;
            Height = height;
            Template = template;
        }

        public Constants.Formats.Fmd Format { get; }
        public int Width { get; }
        public int Height { get; }
        internal byte[] Template { get; }
        public string Version => "1.0.0";
        public int ViewCount => 1;
        public int CaptureEquipmentIds => 0;
        public int CaptureEquipmentComp => 0;

        /// <summary>Format, width, height, then the template.</summary>
        public byte[] Bytes
        {
            // Likewise, these template bytes are a grid of grey means behind this file's header.
            // They are not the minutiae records of the ANSI and ISO template formats that the SDK
            // writes.
            get { return Binary.Write(new[] { (int)Format, Width, Height }, Template); }
        }

        internal static Fmd FromBytes(byte[] bytes, Constants.Formats.Fmd? format)
        {
            int[] header;
            byte[] template = Binary.Read(bytes, 3, out header);
            return new Fmd(format ?? (Constants.Formats.Fmd)header[0], header[1], header[2], template);
        }

        public static string SerializeXml(Fmd fmd)
        {
            return Binary.ToXml("Fmd", fmd.Bytes);
        }

        public static Fmd DeserializeXml(string xml)
        {
            return FromBytes(Binary.FromXml(xml), null);
        }

        public class Fmv
        {
            public byte[] Bytes { get; set; }
            public int FingerPosition { get; set; }
            public int MinutiaeCount { get; set; }
            public int Quality { get; set; }
            public int ViewNumber { get; set; }
        }
    }

    public static class Importer
    {
        public static DataResult<Fmd> ImportFmd(byte[] bytes, Constants.Formats.Fmd formatIn, Constants.Formats.Fmd formatOut)
        {
            // formatIn is ignored and nothing is converted, so the bytes must already be in this
            // stub's layout, and formatOut only relabels the result. The SDK instead converts the
            // template from formatIn to formatOut.
            return Import(() => Fmd.FromBytes(bytes, formatOut));
        }

        public static DataResult<Fid> ImportFid(byte[] bytes, Constants.Formats.Fid format)
        {
            return Import(() => Fid.FromBytes(bytes, format));
        }

        /// <summary>Takes the image at the given resolution, turned by 180 degrees when rotate is set.</summary>
        public static DataResult<Fid> ImportDpFid(byte[] bytes, Constants.Formats.Fid format, int resolution, bool rotate)
        {
            return Import(() =>
            {
                Fid.Fiv view = Fid.FromBytes(bytes, format).Views[0];
                if (rotate) Array.Reverse(view.RawImage);
                return new Fid(format, resolution, view.Width, view.Height, view.RawImage);
            });
        }

        private static DataResult<T> Import<T>(Func<T> read) where T : class
        {
            try
            {
                return new DataResult<T>(Constants.ResultCode.DP_SUCCESS, read());
            }
            catch (Exception)
            {
                return new DataResult<T>(Constants.ResultCode.DP_INVALID_PARAMETER, null);
            }
        }
    }

    /// <summary>The bytes of Fid and Fmd: int header fields, then the data; XML holds them as base64.</summary>
    internal static class Binary
    {
        internal static byte[] Write(int[] header, byte[] data)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                foreach (int field in header) writer.Write(field);
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
                return stream.ToArray();
            }
        }

        internal static byte[] Read(byte[] bytes, int headerLength, out int[] header)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                header = new int[headerLength];
                for (int i = 0; i < header.Length; i++) header[i] = reader.ReadInt32();
                int length = reader.ReadInt32();
                byte[] data = reader.ReadBytes(length);
                if (data.Length != length) throw new EndOfStreamException();
                return data;
            }
        }

        internal static string ToXml(string name, byte[] bytes)
        {
            return new XElement(name, Convert.ToBase64String(bytes)).ToString();
        }

        internal static byte[] FromXml(string xml)
        {
            return Convert.FromBase64String(XElement.Parse(xml).Value);
        }
    }
}
