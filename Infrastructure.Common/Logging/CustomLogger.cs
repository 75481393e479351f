using System;
using System.IO;
using Infrastructure.Common.Enums;

namespace Logging
{
    public static class CustomLogger
    {
        /// <summary>
        /// Appends one line (time, venue, type, category, message, exception) to Log.txt beside the
        /// binaries.
        /// </summary>
        public static void CreateLog(int pVenueID, LordaliaLogType pType, string pMessage, Exception pException, bool pIsServer, LordaliaLogCategory pCategory)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), pVenueID, pType, pCategory, pMessage, pException?.ToString().Replace(Environment.NewLine, " | "));
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), line + Environment.NewLine);
        }
    }
}
