/*
 * Hosts a DPUruNet fingerprint reader as an ActiveX control. COM clients create this UserControl,
 * point it at a reader through ReaderX, ReaderX_VB6 or the reader constructor used by
 * XReaderCollection, and then drive it with Open, Capture and the other calls. Most of these
 * forward to the reader and return its result code as a name. Capture runs on a background thread
 * and reports through the two events, whose handlers are invoked on that thread. The static
 * registration methods write the extra registry keys an ActiveX host expects, and the
 * object-safety methods report no options.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GarlaVik
{
    //
    // ################################################################
    // XReader
    // ################################################################
    //

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C4287526-1485-48CB-99BB-6CC4A3552B81")]
    [ComSourceInterfaces(typeof(ReaderEvents))]
    public class XReader : System.Windows.Forms.UserControl, IXReader, IObjectSafety
    {
        /// <summary>
        /// Stays null after the parameterless constructor until ReaderX or ReaderX_VB6 assigns it.
        /// Every member that reads it throws NullReferenceException before then.
        /// </summary>
        DPUruNet.Reader m_reader = null;
        /// <summary>
        /// Holds the most recent capture thread. Capture checks whether it is still alive to refuse
        /// a second capture while one is running.
        /// </summary>
        private System.Threading.Thread threadHandle;

        /// <summary>
        /// OLEMISC flags that registration combines into the MiscStatus registry value.
        /// </summary>
        private const int OLEMISC_RECOMPOSEONRESIZE = 1;
        private const int OLEMISC_CANTLINKINSIDE = 16;
        private const int OLEMISC_INSIDEOUT = 128;
        private const int OLEMISC_ACTIVATEWHENVISIBLE = 256;
        private const int OLEMISC_SETCLIENTSITEFIRST = 131072;

        /// <summary>
        /// Each event starts with an empty delegate, so raising it never hits a null invocation
        /// list, even when no client has subscribed.
        /// </summary>
        public event FingerprintCaptured OnCaptured = delegate{};
        public event FingerprintCaptured On_Captured = delegate{};


        // constructors
        public XReader() : base() { }
        /// <summary>
        /// Used by XReaderCollection and by the events, which wrap the same reader in a fresh
        /// XReader for each notification.
        /// </summary>
        public XReader(DPUruNet.Reader reader) : base() { m_reader = reader; }

        /// <summary>
        /// Reading returns this control itself. Assigning another XReader makes this one share that
        /// control's reader.
        /// </summary>
        public XReader ReaderX 
        {
            get { return this; }
            set {   m_reader = value.Reader; 
                    // Adds this control's current On_Captured invocation list to the other
                    // control's event. Delegates are immutable, so handlers subscribed here later
                    // are not forwarded.
                    value.On_Captured += On_Captured;
            }
        }

        public DPUruNet.Reader Reader
        {
            get { return m_reader; }
        }

        /// <summary>
        /// Reads the reader's Status without querying the device again. GetStatus calls the
        /// reader's GetStatus first and then reads this same value.
        /// </summary>
        public string Status
        {
            get { return m_reader.Status.Status.ToString(); }
        }

        public string Name
        {
            get { return m_reader.Description.Name; }
        }

        public string SerialNumber
        {
            get { return m_reader.Description.SerialNumber; }
        }

        public string Modality
        {
            get { return m_reader.Description.Modality.ToString(); }
        }

        public string Technology
        {
            get { return m_reader.Description.Technology.ToString(); }
        }

        public string VendorName
        {
            get { return m_reader.Description.Id.VendorName; }
        }

        public int VendorId
        {
            get { return m_reader.Description.Id.VendorId; }
        }

        public string ProductName
        {
            get { return m_reader.Description.Id.ProductName; }
        }

        public int ProductId
        {
            get { return m_reader.Description.Id.ProductId; }
        }

        public string FirmwareVersion
        {
            get { return m_reader.Description.Version.FirmwareVersion; }
        }

        public string HardwareVersion
        {
            get { return m_reader.Description.Version.HardwareVersion; }
        }

        public int FingerDetected
        {
            get { return m_reader.Status.FingerDetected; }
        }

        public string VendorData
        {
            get { return m_reader.Status.VendorData; }
        }

        public bool CanCapture
        {
            get { return m_reader.Capabilities.CanCapture; }
        }

        public bool CanStream
        {
            get { return m_reader.Capabilities.CanStream; }
        }

        public bool ExtractFeatures
        {
            get { return m_reader.Capabilities.ExtractFeatures; }
        }

        public bool CanMatch
        {
            get { return m_reader.Capabilities.CanMatch; }
        }

        public bool CanIdentify
        {
            get { return m_reader.Capabilities.CanIdentify; }
        }

        public bool HasFingerprintStorage
        {
            get { return m_reader.Capabilities.HasFingerprintStorage; }
        }

        public bool HasPowerManagement
        {
            get { return m_reader.Capabilities.HasPowerManagement; }
        }

        public bool HasCalibration
        {
            get { return m_reader.Capabilities.HasCalibration; }
        }

        public bool PIVCompliant
        {
            get { return m_reader.Capabilities.PIVCompliant; }
        }

        /// <summary>
        /// Copies each resolution into a new ArrayList on every read, so changes to the returned
        /// list do not touch the reader's capabilities.
        /// </summary>
        public System.Collections.ArrayList Resolutions
        {
            get
            {
                System.Collections.ArrayList resolutions = new System.Collections.ArrayList();

                foreach (int resolution in m_reader.Capabilities.Resolutions)
                {
                    resolutions.Add(resolution);
                }

                return resolutions;
            }
        }

        public int IndicatorType
        {
            get { return m_reader.Capabilities.IndicatorType; }
        }

        /// <summary>
        /// Does the same as setting ReaderX, but for the OnCaptured event. The argument is cast to
        /// XReader, which throws InvalidCastException for anything else, and this control's current
        /// OnCaptured handlers are added to the argument's event.
        /// </summary>
        public void ReaderX_VB6(Object readerX)
        {
            m_reader = ((XReader)readerX).Reader;

            ((XReader)readerX).OnCaptured += OnCaptured;
        }

        /// <summary>
        /// Enum.IsDefined with a string matches a member name exactly, so a misspelled or
        /// differently cased priority silently opens with cooperative priority. A null priority
        /// makes Enum.IsDefined throw ArgumentNullException.
        /// </summary>
        public string Open(string priority)
        {
            if (Enum.IsDefined(typeof(DPUruNet.Constants.CapturePriority), priority))
            {
                return m_reader.Open((DPUruNet.Constants.CapturePriority)Enum.Parse(typeof(DPUruNet.Constants.CapturePriority), priority)).ToString();
            }
            else
            {
                return m_reader.Open(DPUruNet.Constants.CapturePriority.DP_PRIORITY_COOPERATIVE).ToString();
            }
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }

        public string Calibrate()
        {
            return m_reader.Calibrate().ToString();
        }

        /// <summary>
        /// Asks the reader to refresh its status. On success it returns the status state's name,
        /// otherwise the failing result code's name, so callers must tell the two kinds of string
        /// apart.
        /// </summary>
        public string GetStatus()
        {
            DPUruNet.Constants.ResultCode result = m_reader.GetStatus();

            if (result == DPUruNet.Constants.ResultCode.DP_SUCCESS)
            {
                return m_reader.Status.Status.ToString();
            }
            else
            {
                return result.ToString();
            }
        }

        public string Reset()
        {
            return m_reader.Reset().ToString();
        }

        /// <summary>
        /// Validation runs on the caller's thread. If the format is not a Fid member name or the
        /// processing value is not defined, both events fire at once with DP_INVALID_PARAMETER, a
        /// canceled quality, score Int32.MaxValue and no data, and no thread starts.
        /// </summary>
        public void Capture(string formatOut, int processing, int timeout, int resolution)
        {
            if (!Enum.IsDefined(typeof(DPUruNet.Constants.Formats.Fid), formatOut) || !Enum.IsDefined(typeof(DPUruNet.Constants.CaptureProcessing), processing))
            {
                OnCaptured(new XReader(m_reader), new XCaptureResult(new DPUruNet.CaptureResult(DPUruNet.Constants.ResultCode.DP_INVALID_PARAMETER, DPUruNet.Constants.CaptureQuality.DP_QUALITY_CANCELED, Int32.MaxValue, null)));
                On_Captured(new XReader(m_reader), new XCaptureResult(new DPUruNet.CaptureResult(DPUruNet.Constants.ResultCode.DP_INVALID_PARAMETER, DPUruNet.Constants.CaptureQuality.DP_QUALITY_CANCELED, Int32.MaxValue, null)));
                return;
            }

            // Only one capture thread runs at a time. A call made while the previous one is alive
            // gets a DP_DEVICE_BUSY result through the events instead, and the running capture
            // continues.
            if (threadHandle != null && threadHandle.IsAlive)
            {
                OnCaptured(new XReader(m_reader), new XCaptureResult(new DPUruNet.CaptureResult(DPUruNet.Constants.ResultCode.DP_DEVICE_BUSY, DPUruNet.Constants.CaptureQuality.DP_QUALITY_CANCELED, Int32.MaxValue, null)));
                On_Captured(new XReader(m_reader), new XCaptureResult(new DPUruNet.CaptureResult(DPUruNet.Constants.ResultCode.DP_DEVICE_BUSY, DPUruNet.Constants.CaptureQuality.DP_QUALITY_CANCELED, Int32.MaxValue, null)));
            }
            else
            {
                threadHandle = new System.Threading.Thread(CaptureThread);
                // A background thread does not keep the process alive if the host exits while a
                // capture is still blocked in the reader.
                threadHandle.IsBackground = true;
                // The four arguments travel as one object array in this order, and CaptureThread
                // reads them back by index, so both sides must change together.
                threadHandle.Start(new object[4] { formatOut, processing, timeout, resolution });
            }
        }

        /// <summary>
        /// Runs on the capture thread: it unpacks the arguments, blocks in the reader's Capture,
        /// then raises On_Captured before OnCaptured, the opposite order to the synchronous error
        /// paths in Capture.
        /// </summary>
        private void CaptureThread(Object parameters)
        {
            // Parsing cannot fail here because Capture already checked the name with
            // Enum.IsDefined.
            DPUruNet.Constants.Formats.Fid formatOut = (DPUruNet.Constants.Formats.Fid)Enum.Parse(typeof(DPUruNet.Constants.Formats.Fid), (string)((Object[])parameters)[0]);
            DPUruNet.Constants.CaptureProcessing processing = (DPUruNet.Constants.CaptureProcessing)((Object[])parameters)[1];

            try
            {
                DPUruNet.CaptureResult result = m_reader.Capture(formatOut, processing, (int)((Object[])parameters)[2], (int)((Object[])parameters)[3]);

                On_Captured(new XReader(m_reader), new XCaptureResult(result));
                OnCaptured(new XReader(m_reader), new XCaptureResult(result));
            }
            catch (System.Exception e)
            {
                // An exception from the reader or from an event handler is shown in a message box
                // from this thread instead of being rethrown. Any events not yet raised for this
                // capture are skipped.
                System.Windows.Forms.MessageBox.Show("capture thread error:  " + e.Message);
            }
        }

        public string CancelCapture()
        {
            return m_reader.CancelCapture().ToString();
        }

        /// <summary>
        /// Synchronous counterpart of Capture with the same argument checks. An invalid format or
        /// processing value returns the DP_INVALID_PARAMETER result instead of raising events.
        /// </summary>
        public XCaptureResult GetStreamImage(string formatOut, int processing, int resolution)
        {
            if (!Enum.IsDefined(typeof(DPUruNet.Constants.Formats.Fid), formatOut) || !Enum.IsDefined(typeof(DPUruNet.Constants.CaptureProcessing), processing))
            {
                return new XCaptureResult(new DPUruNet.CaptureResult(DPUruNet.Constants.ResultCode.DP_INVALID_PARAMETER, DPUruNet.Constants.CaptureQuality.DP_QUALITY_CANCELED, Int32.MaxValue, null));
            }
            else
            {
                return new XCaptureResult(m_reader.GetStreamImage((DPUruNet.Constants.Formats.Fid)Enum.Parse(typeof(DPUruNet.Constants.Formats.Fid), formatOut),
                                                                    (DPUruNet.Constants.CaptureProcessing)processing,
                                                                    resolution));
            }
        }

        public string StartStreaming()
        {
            return m_reader.StartStreaming().ToString();
        }

        public string StopStreaming()
        {
            return m_reader.StopStreaming().ToString();
        }

        /// <summary>
        /// Called during COM registration. The message is written to the console and the exception
        /// rethrown so registration fails.
        /// </summary>
        [ComRegisterFunction]
        private static void Register(Type t)
        {
            try
            {
                RegasmRegisterControl(t);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        [ComUnregisterFunction]
        private static void Unregister(Type t)
        {
            try
            {
                RegasmUnregisterControl(t);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        public static void RegasmRegisterControl(Type t)
        {
            // Opens the class key, named in brace form, with write access. The key must already
            // exist, because classKey is used below without a null check.
            using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + t.GUID.ToString("B"), true))
            {
                using (RegistryKey inprocServer = classKey.OpenSubKey("InprocServer32", true))
                {
                    if (inprocServer != null)
                    {
                        // Points the in-process server at mscoree.dll in the system directory,
                        // replacing any default value already there.
                        inprocServer.SetValue(null, Environment.SystemDirectory + "\\mscoree.dll");
                    }
                }

                // Creates an empty Control subkey. Only its presence matters, so the key is
                // disposed at once.
                using (classKey.CreateSubKey("Control"))
                {
                }

                using (RegistryKey miscStatus = classKey.CreateSubKey("MiscStatus"))
                {
                    // The five flags add up to 256 + 131072 + 128 + 16 + 1 = 131473, which is
                    // stored as the string "131473".
                    int status = OLEMISC_ACTIVATEWHENVISIBLE | OLEMISC_SETCLIENTSITEFIRST | OLEMISC_INSIDEOUT | OLEMISC_CANTLINKINSIDE | OLEMISC_RECOMPOSEONRESIZE;
                    miscStatus.SetValue("", status.ToString(), RegistryValueKind.String);
                }

                using (RegistryKey toolBoxBitmap = classKey.CreateSubKey("ToolBoxBitmap32"))
                {
                    // The default value is the assembly's file path followed by ", 101".
                    toolBoxBitmap.SetValue("", System.Reflection.Assembly.GetExecutingAssembly().Location + ", 101", RegistryValueKind.String);
                }

                using (RegistryKey typeLib = classKey.CreateSubKey("TypeLib"))
                {
                    Guid libId = Marshal.GetTypeLibGuidForAssembly(t.Assembly);
                    typeLib.SetValue("", libId.ToString("B"), RegistryValueKind.String);
                }

                using (RegistryKey version = classKey.CreateSubKey("Version"))
                {
                    int major = 0;
                    int minor = 0;
                    // The version is written as "major.minor", for example "1.0" when the type
                    // library version is 1.0.
                    Marshal.GetTypeLibVersionForAssembly(t.Assembly, out major, out minor);
                    version.SetValue("", String.Format("{0}.{1}", major, minor));
                }
            }
        }

        public static void RegasmUnregisterControl(Type t)
        {
            // Removes the whole class key with all the subkeys written above. DeleteSubKeyTree
            // throws ArgumentException if the key is already gone, which Unregister logs and
            // rethrows.
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + t.GUID.ToString("B"));
        }

        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Safe for neither untrusted callers nor untrusted data: a page's script can't drive the reader unasked.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return 0;
        }

        /// <summary>
        /// Example: mask 1 with enabled 1 gives 1 &amp; 1 = 1 and returns E_FAIL, while mask 3 with
        /// enabled 0 gives 0 and returns S_OK. Turning options off matches what
        /// GetInterfaceSafetyOptions reports.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // E_FAIL when asked to enable an option, as none is supported.
            return (dwOptionSetMask & dwEnabledOptions) == 0 ? 0 : unchecked((int)0x80004005);
        }

        /// <summary>
        /// Bit flags of the object-safety options, each a power of two so they combine with OR.
        /// This control reports none of them.
        /// </summary>
        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 2,
            INTERFACE_USES_DISPEX = 4,
            INTERFACE_USES_SECURITY_MANAGER = 8,
        }
    }
}
