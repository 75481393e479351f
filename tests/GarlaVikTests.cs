/*
 * Tests the GarlaVik reader objects against a simulated reader. Tests that need a reader call
 * Finger.NewReader to point DPURUNET_FINGER at a new image path, then Finger.Place writes a
 * finger's image there before each capture. Capture turns the reader's OnCaptured event into a
 * return value, retrying while the reader is busy. Results are checked through the same objects a
 * caller would use: result codes, image bytes, imported images, enrollment and identification.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GarlaVik;
using Xunit;

namespace Tests
{
    public class GarlaVikTests
    {
        /// <summary>Captures the finger through XReader and returns what its OnCaptured event gave.</summary>
        private static XCaptureResult Capture(XReader pReader, string pFormat)
        {
            XCaptureResult captured = null;
            var done = new ManualResetEvent(false);
            FingerprintCaptured handler = (reader, result) => { captured = result; done.Set(); };
            pReader.OnCaptured += handler;
            // Each attempt resets the event first, so a Set left over from a busy attempt cannot
            // end the next wait early. The loop repeats until the result code is anything but
            // DP_DEVICE_BUSY. A ten-second wait with no OnCaptured fails the test.
            do
            {
                // The last capture's thread may still be ending: the reader then answers busy.
                done.Reset();
                pReader.Capture(pFormat, 0, 5000, 500);
                Assert.True(done.WaitOne(10000));
            } while (captured.ResultCode == "DP_DEVICE_BUSY");
            // The handler is unhooked so that later captures on the same reader cannot write into
            // this call's captured variable.
            pReader.OnCaptured -= handler;
            return captured;
        }

        private static XReader OpenReader()
        {
            // Assert.Single fails unless exactly one reader is listed, the cast fails if that
            // reader is not an XReader, and any Open result other than DP_SUCCESS fails the test.
            var reader = (XReader)Assert.Single(new XReaderCollection().GetReaders());
            Assert.Equal("DP_SUCCESS", reader.Open("DP_PRIORITY_COOPERATIVE"));
            return reader;
        }

        [Fact]
        public void Capture_raises_OnCaptured_with_the_finger_image()
        {
            Finger.NewReader();
            XReader reader = OpenReader();
            // Finger 0 is a left-to-right grey ramp (pixel value x * 4), so the captured bytes can
            // be compared exactly with Finger.Pixels(0).
            Finger.Place(0);

            XCaptureResult result = Capture(reader, "ANSI");

            Assert.Equal("DP_SUCCESS", result.ResultCode);
            var view = (XFid.XFiv)Assert.Single(result.Fid.Fivs);
            Assert.Equal(Finger.Size, view.Width);
            Assert.Equal(Finger.Pixels(0), (byte[])view.Bytes.ToArray(typeof(byte)));
            // FromBase64String throws on text that is not valid Base64, so this line checks the
            // encoding as well as that the half-scale bitmap is not empty.
            Assert.NotEmpty(Convert.FromBase64String(view.Bitmap(0.5)));

            // Imported at the resolution given, turned when asked.
            XFid imported = new XImporter().ImportDpFid(result.Fid.Bytes, "ANSI", 1000, 1).Fid;
            // Array.Reverse over the whole row-major buffer puts the last pixel first, which is
            // the 64 by 64 image turned half round. The import's last argument, 1, must produce
            // that turn, and 1000 must become the resolution.
            byte[] turned = Finger.Pixels(0);
            Array.Reverse(turned);
            Assert.Equal(1000, imported.Resolution);
            Assert.Equal(turned, (byte[])((XFid.XFiv)imported.Fivs[0]).Bytes.ToArray(typeof(byte)));
        }

        [Fact]
        public void A_capture_that_throws_is_shown_to_the_user_and_leaves_the_host_running()
        {
            // The reader is never opened, and the test expects no exception on this line. Instead
            // it waits for the message box that the component must raise.
            new XReader().Capture("ANSI", 0, 5000, 500);

            Form shown = null;
            // Polls every 50 ms, up to 100 times (about five seconds), for an open form whose type
            // name contains MessageBox.
            for (int i = 0; i < 100 && shown == null; i++)
            {
                Thread.Sleep(50);
                shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
            }
            Assert.NotNull(shown);
            // The box belongs to another thread's message loop, so Close is marshalled to that
            // thread through Control.Invoke.
            shown.Invoke((Action)shown.Close);
        }

        [Fact]
        public void Objects_are_not_marked_safe_for_untrusted_callers_or_data()
        {
            Guid iid = Guid.Empty;
            foreach (IObjectSafety objectSafety in new IObjectSafety[] { new XReader(), new XFid() })
            {
                int supported, enabled;
                objectSafety.GetInterfaceSafetyOptions(ref iid, out supported, out enabled);

                // Both masks must be zero: the object reports no safety options as supported and
                // none as enabled.
                Assert.Equal(0, supported | enabled);
                // 3 sets both IObjectSafety option bits, untrusted caller (1) and untrusted data
                // (2). Any nonzero return counts as a refusal.
                Assert.NotEqual(0, objectSafety.SetInterfaceSafetyOptions(ref iid, 3, 3));
            }
        }

        [Fact]
        public void Enrolled_finger_is_identified_and_another_is_not()
        {
            Finger.NewReader();
            XReader reader = OpenReader();
            var extraction = new XFeatureExtraction();
            var enrollment = new XEnrollment();
            // Four captures of finger 0 are each turned into a pre-registration FMD and loaded
            // into the enrollment before the enrollment FMD is made.
            for (int i = 0; i < 4; i++)
            {
                Finger.Place(0);
                enrollment.LoadFmd(extraction.CreateFmdFromFid(Capture(reader, "ANSI").Fid, "DP_PRE_REGISTRATION").Fmd);
            }
            XFmdResult enrolled = enrollment.CreateEnrollmentFmd("ANSI");
            var comparison = new XComparison();
            // The enrolled FMD makes an XML round trip before the comparison loads it: serialised,
            // read into a new XFmd, then serialised again. A fault in that path would make the
            // identification below fail.
            comparison.LoadFmdsXml(new XFmd().DeserializeXml(enrolled.Fmd.SerializeXml()).SerializeXml());
            Finger.Place(0);
            XFmd same = extraction.CreateFmdFromFid(Capture(reader, "ANSI").Fid, "ANSI").Fmd;
            Finger.Place(1);
            XFmd other = extraction.CreateFmdFromFid(Capture(reader, "ANSI").Fid, "ANSI").Fmd;
            // The other finger's Compare score must lie above this threshold, which is also the
            // threshold Identify is given.
            int threshold = DPUruNet.Constants.PROBABILITY_ONE / 100000;

            Assert.Equal("DP_SUCCESS", enrolled.ResultCode);
            // "0-0" is the one index Identify must list for the same finger. Finger 1, a
            // top-to-bottom ramp, must give none.
            Assert.Equal(new[] { "0-0" }, comparison.Identify(same, 0, threshold, 1).Indexes.ToArray());
            Assert.Empty(comparison.Identify(other, 0, threshold, 1).Indexes);
            Assert.True(int.Parse(comparison.Compare(enrolled.Fmd, 0, other, 0).Score) > threshold);
        }

        [Fact]
        public void Invalid_formats_are_answered_with_DP_INVALID_PARAMETER()
        {
            Finger.NewReader();
            // Each call gets a format the component does not take: BMP for capture, PNG for
            // extraction and for an enrollment with nothing loaded. Each must answer with a result
            // code rather than throw.
            Assert.Equal("DP_INVALID_PARAMETER", Capture(OpenReader(), "BMP").ResultCode);
            Assert.Equal("DP_INVALID_PARAMETER", new XFeatureExtraction().CreateFmdFromFid(new XFid(), "PNG").ResultCode);
            Assert.Equal("DP_INVALID_PARAMETER", new XEnrollment().CreateEnrollmentFmd("PNG").ResultCode);
        }
    }
}
