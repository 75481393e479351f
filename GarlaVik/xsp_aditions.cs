/*
 * Exposes the SDK's import, feature extraction, enrollment and comparison operations to COM
 * clients. Format names are passed as strings and byte data as ArrayLists. Each format name is
 * checked with Enum.IsDefined before Enum.Parse. An unknown name returns a DP_INVALID_PARAMETER
 * result with null data, and the SDK is never called. SDK results are wrapped in XFmdResult,
 * XFidResult, XCompareResult or XIdentifyResult. XEnrollment and XComparison each keep a list of
 * templates that must be loaded before CreateEnrollmentFmd or Identify runs, and that persists
 * until ClearFmds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using DPUruNet;

namespace GarlaVik
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FE1B0EE1-E7B2-4106-83E2-F7C3D58517DC")]
    public class XFmdResult : ObjectSafety
    {
        public XFmdResult(DPUruNet.DataResult<DPUruNet.Fmd> fmdResult)
        {
            m_fmdResult = fmdResult;
        }

        private DPUruNet.DataResult<DPUruNet.Fmd> m_fmdResult;

        /// <summary>
        /// A new XFmd is built on every read. After a rejected format, Data is null and the
        /// returned wrapper holds null.
        /// </summary>
        public XFmd Fmd
        {
            get { return new XFmd(m_fmdResult.Data); }
        }

        /// <summary>
        /// Gives the enum name, such as "DP_INVALID_PARAMETER" for a rejected format string.
        /// </summary>
        public string ResultCode
        {
            get { return m_fmdResult.ResultCode.ToString(); }
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1CCD0953-6FEB-46E8-A4D7-FB583D2A1DA2")]
    public class XFidResult : ObjectSafety
    {
        public XFidResult(DPUruNet.DataResult<DPUruNet.Fid> fidResult)
        {
            m_fidResult = fidResult;
        }

        private DPUruNet.DataResult<DPUruNet.Fid> m_fidResult;

        public XFid Fid
        {
            get { return new XFid(m_fidResult.Data); }
        }

        public string ResultCode
        {
            get { return m_fidResult.ResultCode.ToString(); }
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("803FCBB9-D4BA-48F1-BB36-C6040783B3D1")]
    public class XImporter : ObjectSafety
    {
        /// <summary>
        /// Enum.IsDefined with a string matches member names only and is case-sensitive. A numeric
        /// string such as "1" is rejected here even though Enum.Parse would accept it.
        /// </summary>
        public XFmdResult ImportFmd(ArrayList bytes, string formatIn, string formatOut)
        {   
            if (!(Enum.IsDefined(typeof(Constants.Formats.Fmd), formatIn) && Enum.IsDefined(typeof(Constants.Formats.Fmd), formatOut)))
                return new XFmdResult(new DPUruNet.DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            // ToArray(typeof(byte)) requires every element to be a boxed byte; an element of any
            // other type throws InvalidCastException.
            return new XFmdResult(Importer.ImportFmd((byte[])bytes.ToArray(typeof(byte)), (Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), formatIn), (Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), formatOut)));
        }

        public XFidResult ImportDpFid(ArrayList bytes, string format, int resolutionIn, int rotate)
        {
            if (!Enum.IsDefined(typeof(Constants.Formats.Fid), format))
                return new XFidResult(new DPUruNet.DataResult<Fid>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            // Script passes rotate as an int; any nonzero value becomes true.
            return new XFidResult(Importer.ImportDpFid((byte[])bytes.ToArray(typeof(byte)), (Constants.Formats.Fid)Enum.Parse(typeof(Constants.Formats.Fid), format), resolutionIn, rotate != 0));
        }

        public XFidResult ImportFid(ArrayList bytes, string formatIn)
        {
            if (!Enum.IsDefined(typeof(Constants.Formats.Fid), formatIn))
                return new XFidResult(new DPUruNet.DataResult<Fid>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            return new XFidResult(Importer.ImportFid((byte[])bytes.ToArray(typeof(byte)), (Constants.Formats.Fid)Enum.Parse(typeof(Constants.Formats.Fid), formatIn)));
        }

    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("733A2D1B-9F3D-423D-8700-4F2C8E88EAF9")]
    public class XFeatureExtraction : ObjectSafety
    {
        public XFmdResult CreateFmdFromFid(XFid fid, string format)
        {   
            if (!Enum.IsDefined(typeof(Constants.Formats.Fmd), format))
                return new XFmdResult(new DPUruNet.DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            return new XFmdResult(FeatureExtraction.CreateFmdFromFid(fid.Fid, (Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), format)));
        }

        public XFmdResult CreateFmdFromRaw(XFid fid, string format)
        {
            if (!Enum.IsDefined(typeof(Constants.Formats.Fmd), format) || fid == null)
                return new XFmdResult(new DPUruNet.DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            // When the loop ends, view holds the last entry of Views, so a single-view Fid gives
            // its only view.
            Fid.Fiv view = null;
            foreach (Fid.Fiv v in fid.Fid.Views)
            {
                view = v;
            }

            // Image size and finger position come from the view, while CbeffId and resolution come
            // from the enclosing Fid.
            return new XFmdResult(FeatureExtraction.CreateFmdFromRaw(view.RawImage, view.FingerPosition, fid.Fid.CbeffId, view.Width, view.Height, fid.Fid.Resolution, (Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), format)));
        }


    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A1589E23-FE6E-43D8-9EDF-93142671C47A")]
    public class XEnrollment : ObjectSafety
    {
        /// <summary>
        /// Templates gather across calls to LoadFmdsXml and LoadFmd until ClearFmds empties the
        /// list.
        /// </summary>
        private List<Fmd> m_fmds;
        public XEnrollment()
        {
            m_fmds = new List<Fmd>();
        }

        public void LoadFmdsXml(string fmds)
        {
            // Splitting removes the closing tag, so it is added back to each piece.
            // "<Fmd>A</Fmd><Fmd>B</Fmd>" splits into "<Fmd>A" and "<Fmd>B", and each is parsed as
            // a complete element.
            string[] xmlStrings = fmds.Split(new string[] { "</Fmd>" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string xmlString in xmlStrings)
            {
                m_fmds.Add(Fmd.DeserializeXml(String.Format("{0}</Fmd>", xmlString)));
            }
        }
        public void LoadFmd(XFmd fmd)
        {
            m_fmds.Add(fmd.Fmd);
        }

        public void ClearFmds()
        {
            m_fmds.Clear();
        }

        public XFmdResult CreateEnrollmentFmd(string format)
        {
            if (!Enum.IsDefined(typeof(Constants.Formats.Fmd), format))
                return new XFmdResult(new DPUruNet.DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null));

            // Uses every template loaded so far and does not clear the list, so a new enrollment
            // needs ClearFmds first.
            return new XFmdResult(Enrollment.CreateEnrollmentFmd((Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), format), m_fmds));
        }

    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("18C16F6D-A043-4DAE-9A5A-B0018BDEE4B9")]
    public class XCompareResult : ObjectSafety
    {
        public XCompareResult(CompareResult compareResult)
        {
            m_compareResult = compareResult;
        }

        private CompareResult m_compareResult;

        public string Score
        {
            // The numeric score is sent to script as text.
            get { return m_compareResult.Score.ToString(); }
        }

        public string ResultCode
        {
            get { return m_compareResult.ResultCode.ToString(); }
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DF4A86AB-7576-4E1E-A4A5-AAF00E351F0A")]
    public class XIdentifyResult : ObjectSafety
    {
        /// <summary>
        /// A null result leaves both fields null, so Indexes returns null. A non-null result with
        /// null Indexes gives an empty list.
        /// </summary>
        public XIdentifyResult(IdentifyResult identifyResult)
        {
            if (identifyResult != null)
            {
                m_identifyResult = identifyResult;
                m_indexes = new ArrayList();

                if (identifyResult.Indexes != null)
                {
                    foreach (int[] i in identifyResult.Indexes)
                    {
                        // Each index pair becomes one string; the pair {3, 0} gives "3-0".
                        m_indexes.Add(String.Format("{0}-{1}", (i[0].ToString()), (i[1].ToString())));
                    }
                }
            }
        }

        private IdentifyResult m_identifyResult;
        private ArrayList m_indexes;

        public ArrayList Indexes
        {
            get { return m_indexes; }
        }

        public string ResultCode
        {
            get { return m_identifyResult.ResultCode.ToString(); }
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C864A916-E288-439B-8054-C695C9677D84")]
    public class XComparison : ObjectSafety
    {
        private List<Fmd> m_fmdsList;
        public XComparison()
        {
            m_fmdsList = new List<Fmd>();
        }

        public void LoadFmdsXml(string fmds)
        {
            string[] xmlStrings = fmds.Split(new string[] { "</Fmd>" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string xmlString in xmlStrings )
            {
                m_fmdsList.Add(Fmd.DeserializeXml(String.Format("{0}</Fmd>", xmlString)));
            }
        }

        public void LoadFmd(XFmd fmd)
        {
            m_fmdsList.Add(fmd.Fmd);
        }

        public void ClearFmds()
        {
            m_fmdsList.Clear();
        }

        /// <summary>
        /// Compares the two given templates directly and ignores the loaded list.
        /// </summary>
        public XCompareResult Compare(XFmd fmd1, int index1, XFmd fmd2, int index2)
        {
           return new XCompareResult(Comparison.Compare(fmd1.Fmd, index1, fmd2.Fmd, index2));
        }

        public XIdentifyResult Identify(XFmd fmd, int index, int thresholdScore, int maxResult)
        {
            // Searches every template in m_fmdsList, in the order they were loaded.
            return new XIdentifyResult(Comparison.Identify(fmd.Fmd, index, m_fmdsList, thresholdScore, maxResult));
        }
    }



}
