using System;

namespace Infrastructure.Common.Utilities
{
    public static class AzurePortal
    {
        public static class HostedServices
        {
            public enum ConnType
            {
                SHD_API_URI,
                PMS2_WEP_API_URI,
                LOGS_API_URI,
                SHORTURL_API_URI,
                LORDALIA_API_URI
            }

            /// <summary>
            /// Reads the hosting environment variable named after pConnType; null when it is not set.
            /// </summary>
            public static string GetEnvironmentVariable(ConnType pConnType)
            {
                return Environment.GetEnvironmentVariable(pConnType.ToString());
            }
        }
    }
}
