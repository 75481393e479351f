/*
 * Declares the COM interface of XFmd, the wrapper of a DPUruNet Fmd, with XML conversion, the raw
 * Bytes as an ArrayList and read-only header fields. Only Fmd itself can be set.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace GarlaVik
{
    [GuidAttribute("4005A8BE-8000-433E-9EE1-D93DB3D416D1")]
    public interface IXFmd
    {
        XFmd DeserializeXml(String xml);

        String SerializeXml();

        DPUruNet.Fmd Fmd { get; set; }

        ArrayList Bytes { get;  }

        int CaptureEquipmentComp { get;  }

        int CaptureEquipmentIds { get; }

        int Format { get;  }

        int Height { get;  }

        int Width { get;  }

        String Version { get;  }

        int ViewCount { get;  }
    }
}
