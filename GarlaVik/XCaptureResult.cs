/*
 * Wraps one DPUruNet capture result for COM clients, turning its quality, score and result code
 * into strings and exposing its image data as an XFid.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GarlaVik
{
    //
    // ################################################################
    // XCaptureResult
    // ################################################################
    //

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("04DB2576-6A76-4E30-837E-24B1ABC9FEB4")]
    public class XCaptureResult : ObjectSafety
    {
        DPUruNet.CaptureResult m_captureResult;

        // constructors
        public XCaptureResult(DPUruNet.CaptureResult captureResult) : base() { m_captureResult = captureResult; }

        public string Quality
        {
            get { return m_captureResult.Quality.ToString(); }
        }

        public string Score
        {
            get { return m_captureResult.Score.ToString(); }
        }

        /// <summary>
        /// Builds a new XFid around the result's data on each read, so two reads give two distinct
        /// wrappers.
        /// </summary>
        public XFid Fid
        {
            get { return new XFid(m_captureResult.Data); }
        }

        public string ResultCode
        {
            get { return m_captureResult.ResultCode.ToString(); }
        }
    }
}
