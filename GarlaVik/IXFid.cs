/*
 * Declares the COM interface of XFid, the wrapper of a DPUruNet Fid. It converts to and from XML
 * and exposes the image's header fields, with Bytes and Fivs as ArrayLists. Everything is
 * read-only apart from the wrapped Fid.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace GarlaVik
{
     [GuidAttribute("F6B26D3B-97A9-498E-95B9-63FE822CD481")]
    public interface IXFid
    {
        XFid DeserializeXml(String xml);

        String SerializeXml();

        DPUruNet.Fid Fid { get; set; }

        ArrayList Bytes { get;  }

        int AquisitionLevel { get;  }

        int Bpp { get;  }

        int CaptureDeviceId { get;  }

        ArrayList Fivs { get;  }

        int CbeffId { get;  }

        int Compression { get;  }

        int FingerCount { get;  }

        int Format { get;  }

        int Resolution { get;  }

        int ImageResolution { get;  }

        int ScaleUnits { get;  }

        int ScanResolution { get;  }

        String Version { get;  }
    }
}
