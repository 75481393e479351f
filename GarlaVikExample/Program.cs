// Example of the GarlaVik library: enrolls the finger of the first image named on the command line,
// then scans each named image and compares it with the enrolled one.
// Usage: DPURUNET_FINGER=<where the reader looks> GarlaVikExample.exe <image> <image> ...
using System;
using System.IO;
using System.Threading;
using GarlaVik;

namespace GarlaVikExample
{
    public static class Program
    {
        private static XReader _reader;

        public static void Main(string[] args)
        {
            _reader = (XReader)new XReaderCollection().GetReaders()[0];
            _reader.Open("DP_PRIORITY_COOPERATIVE");
            Console.WriteLine("Reader: " + _reader.Name + ", status " + _reader.GetStatus());

            var extraction = new XFeatureExtraction();
            var enrollment = new XEnrollment();
            for (int i = 0; i < 4; i++)
            {
                enrollment.LoadFmd(extraction.CreateFmdFromFid(Scan(args[0]), "DP_PRE_REGISTRATION").Fmd);
            }
            XFmd enrolled = enrollment.CreateEnrollmentFmd("ANSI").Fmd;
            Console.WriteLine("Enrolled " + args[0]);

            var comparison = new XComparison();
            comparison.LoadFmdsXml(enrolled.SerializeXml());
            foreach (string image in args)
            {
                XFmd fmd = extraction.CreateFmdFromFid(Scan(image), "ANSI").Fmd;
                XIdentifyResult identified = comparison.Identify(fmd, 0, DPUruNet.Constants.PROBABILITY_ONE / 100000, 1);
                Console.WriteLine(image + ": score " + comparison.Compare(enrolled, 0, fmd, 0).Score + ", " + (identified.Indexes.Count > 0 ? "identified as the enrolled finger" : "not identified"));
            }
            _reader.Dispose();
        }

        /// <summary>Places the image on the reader and captures it.</summary>
        private static XFid Scan(string image)
        {
            XCaptureResult captured = null;
            var done = new ManualResetEvent(false);
            FingerprintCaptured handler = (reader, result) => { captured = result; done.Set(); };
            _reader.OnCaptured += handler;
            File.Copy(image, Environment.GetEnvironmentVariable("DPURUNET_FINGER"), true);
            do
            {
                // The previous capture's thread may still be ending: the reader then answers busy.
                done.Reset();
                _reader.Capture("ANSI", 0, 10000, 500);
                done.WaitOne();
            } while (captured.ResultCode == "DP_DEVICE_BUSY");
            _reader.OnCaptured -= handler;
            Console.WriteLine("Captured " + image + ": " + captured.ResultCode + ", quality " + captured.Quality);
            return captured.Fid;
        }
    }
}
