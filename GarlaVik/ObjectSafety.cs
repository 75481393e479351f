using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace GarlaVik
{
    public class ObjectSafety: IObjectSafety
    {

        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
            INTERFACE_USES_DISPEX = 0x00000004,
            INTERFACE_USES_SECURITY_MANAGER = 0x00000008
        }

        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Safe for neither untrusted callers nor untrusted data: a page's script can't use the objects unasked.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // E_FAIL when asked to enable an option, as none is supported.
            return (dwOptionSetMask & dwEnabledOptions) == 0 ? 0 : unchecked((int)0x80004005);
        }
    }
}
