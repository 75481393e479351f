using System;

namespace Infrastructure.Common.Utilities
{
    public static class Methods
    {
        /// <summary>
        /// True only on a machine whose LORDALIA_DEVELOPMENT_PC environment variable is "1"; a venue
        /// PC does not set it.
        /// </summary>
        public static bool IsLordaliaDevelopmentPC()
        {
            return Environment.GetEnvironmentVariable("LORDALIA_DEVELOPMENT_PC") == "1";
        }
    }
}
