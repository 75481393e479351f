/*
 * Declares the COM-facing contracts of the reader wrapper: IObjectSafety, whose PreserveSig
 * methods return each HRESULT as the int result instead of raising it as an exception; the
 * FingerprintCaptured delegate; IXReader, which lists what XReader exposes; and ReaderEvents, the
 * dispatch interface that XReader names as its event source. Captures finish asynchronously.
 * Capture returns nothing, and results reach clients through OnCaptured and On_Captured, which
 * share one signature.
 */
using System;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;

namespace GarlaVik
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    public interface IObjectSafety
    {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(
            ref Guid riid,
            out int pdwSupportedOptions,
            out int pdwEnabledOptions);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetInterfaceSafetyOptions(
            ref Guid riid,
            int dwOptionSetMask,
            int dwEnabledOptions);
    }

    //
    // ################################################################
    // XReader
    // ################################################################
    //

    public delegate void FingerprintCaptured(XReader reader, XCaptureResult result);

    [GuidAttribute("2E5C00F6-7C71-4796-8E4F-7C3BE55450C8")]
    public interface IXReader
    {
        int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);

        event FingerprintCaptured OnCaptured;

        event FingerprintCaptured On_Captured;

        /// <summary>
        /// Takes an object that must be an XReader at run time. XReader casts it, copies its reader
        /// and forwards its OnCaptured events.
        /// </summary>
        void ReaderX_VB6(object readerX);

        /// <summary>
        /// The priority is the name of a capture priority value, and unknown names fall back to
        /// cooperative in XReader. The result code comes back as its name.
        /// </summary>
        string Open(String priority);

        void Dispose();

        string Calibrate();

        string GetStatus();

        string Reset();

        /// <summary>
        /// Returns at once. The capture outcome, including invalid-argument or busy results,
        /// arrives only through the events.
        /// </summary>
        void Capture(string formatOut, int processing, int timeout, int resolution);

        string CancelCapture();

        /// <summary>
        /// Unlike Capture, returns the image result directly on the calling thread.
        /// </summary>
        XCaptureResult GetStreamImage(string formatOut, int processing, int resolution);

        string StartStreaming();

        string StopStreaming();
        
        DPUruNet.Reader Reader { get; }

        XReader ReaderX { get; set; }
        
        string Status { get; }

        string Name { get; }

        string SerialNumber { get; }

        string Modality { get; }

        string Technology { get; }

        string VendorName { get; }

        int VendorId { get; }

        string ProductName { get; }

        int ProductId { get; }

        string FirmwareVersion { get; }

        string HardwareVersion { get; }

        int FingerDetected { get; }

        string VendorData { get; }

        bool CanCapture { get; }

        bool CanStream { get; }

        bool ExtractFeatures { get; }

        bool CanMatch { get; }

        bool CanIdentify { get; }

        bool HasFingerprintStorage { get; }

        bool HasPowerManagement { get; }

        bool HasCalibration { get; }

        bool PIVCompliant { get; }
        
        /*
         * Returns a collection of resolution values that
         * are available for the fingerprint reader.
         */
        ArrayList Resolutions { get; }

        int IndicatorType { get; }
    }

    //
    // ################################################################
    // ReaderEvents
    // ################################################################
    //
    [Guid("93496083-C9C8-47B8-9429-31A0014399FD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ReaderEvents
    {
        /// <summary>
        /// Each event has its own fixed dispatch id, which identifies the event when it is raised
        /// through IDispatch.
        /// </summary>
        [DispId(1610743814)]
        void On_Captured(XReader reader, XCaptureResult result);

        [DispId(1610743830)]
        void OnCaptured(XReader reader, XCaptureResult result);
    }
}
