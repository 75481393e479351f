using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LordaliaApi;
using TimeAndAttendance.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The web API stand-in on a free loopback port with the sample venue data, Settings.json pointing
    /// the program at it, and a reader image path of its own.
    /// </summary>
    internal sealed class VenueApi : IDisposable
    {
        private readonly ApiServer _server;

        public VenueApi()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = "http://127.0.0.1:" + port;
            _server = new ApiServer(Url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "venue.json"));
            _server.Start();
            SettingsController.WriteToJsonFile(new SettingsController { VenueID = 12, URL = Url });
            CommunicationWrapper.resetAPIUrl();
            Finger.NewReader();
        }

        public string Url { get; }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    internal static class Finger
    {
        public const int Size = 64;

        /// <summary>A reader of its own: DPURUNET_FINGER names a new image path.</summary>
        public static void NewReader()
        {
            Environment.SetEnvironmentVariable("DPURUNET_FINGER", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"));
        }

        /// <summary>The grey levels of one of three different fingers.</summary>
        public static byte[] Pixels(int pFinger)
        {
            var pixels = new byte[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    pixels[y * Size + x] = (byte)(pFinger == 0 ? x * 4 : pFinger == 1 ? y * 4 : (x + y) * 2);
            return pixels;
        }

        /// <summary>Puts the finger on the reader: its image where DPURUNET_FINGER points.</summary>
        public static void Place(int pFinger)
        {
            string path = Environment.GetEnvironmentVariable("DPURUNET_FINGER");
            byte[] pixels = Pixels(pFinger);
            using (var image = new Bitmap(Size, Size))
            {
                for (int i = 0; i < pixels.Length; i++)
                    image.SetPixel(i % Size, i / Size, Color.FromArgb(pixels[i], pixels[i], pixels[i]));
                image.Save(path + ".tmp", ImageFormat.Png);
            }
            File.Move(path + ".tmp", path);
        }

        /// <summary>Places the fingers one after another, each once the reader has taken the one before.</summary>
        public static void PlaceInTurn(params int[] pFingers)
        {
            new Thread(() =>
            {
                foreach (int finger in pFingers)
                {
                    while (File.Exists(Environment.GetEnvironmentVariable("DPURUNET_FINGER"))) Thread.Sleep(20);
                    Place(finger);
                }
            }) { IsBackground = true }.Start();
        }
    }

    internal static class Dialog
    {
        /// <summary>
        /// Shows the dialog, runs pOnShown, and closes it once its MessageLabel passes pDone (or after
        /// 20 seconds). Returns the label's last text.
        /// </summary>
        public static string Show(Form pForm, Func<string, bool> pDone, Action<Form> pOnShown = null)
        {
            Control label = Control(pForm, "MessageLabel");
            string message = null;
            DateTime until = DateTime.Now.AddSeconds(20);
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                message = label.Text;
                if (pDone(message) || DateTime.Now > until) pForm.Close();
            };
            pForm.Shown += (s, e) => { pOnShown?.Invoke(pForm); timer.Start(); };
            pForm.FormClosing += (s, e) => { timer.Stop(); message = label.Text; };
            pForm.ShowDialog();
            pForm.Dispose();
            return message;
        }

        public static Control Control(Form pForm, string pName)
        {
            return pForm.Controls.Find(pName, true)[0];
        }
    }
}
