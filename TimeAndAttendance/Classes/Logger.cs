/*
 * Writes error entries through the shared CustomLogger, tagging each with the venue number read
 * from Settings.json at the time of the call.
 */
using Infrastructure.Common.Enums;
using System;
using System.Windows.Forms;

namespace TimeAndAttendance.Classes
{
    public class Logger
    {
        /// <summary>
        /// Returns -1 only when the settings deserialize to null; a missing file yields the default
        /// venue 0.
        /// </summary>
        private static int getAppVenueID()
        {
            int retValue = -1;
            var settings = SettingsController.ReadFromJsonFile();

            if (settings != null)
            {
                retValue = settings.VenueID;
            }

            return retValue;
        }
        public static void WriteLog(string pMessage, Exception pException)
        {
            Logging.CustomLogger.CreateLog(getAppVenueID(), LordaliaLogType.Error, pMessage, pException, false, LordaliaLogCategory.General);
        }
    }
}
