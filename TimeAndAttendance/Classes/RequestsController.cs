/*
 * Static entry points for the app's server calls. Each one builds a fresh CommunicationWrapper
 * from Settings.json, then makes one synchronous GET or POST to a fixed path and returns the
 * deserialized result. Failures propagate as the wrapper's exceptions, whose messages are JSON,
 * except in IsRunning.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;

namespace TimeAndAttendance.Classes
{
    public class RequestsController
    {
        private static CommunicationWrapper GetCommunicationWrapper()
        {
            return new CommunicationWrapper();
        }

        /// <summary>
        /// Any failure, whether from settings, connection or server, yields false, so the result
        /// also serves as a reachability check.
        /// </summary>
        public static bool IsRunning()
        {
            try
            {
                var client = GetCommunicationWrapper();
                return client.Get<bool>("/utils/IsRunning");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static List<GarletorUserModel> LoadAllUsers()
        {
            CommunicationWrapper caller = GetCommunicationWrapper();
            return caller.Get<List<GarletorUserModel>>("/dataTables/LoadAllUsers");
        }

        public static GarletorUserModel SaveOnlyUser(GarletorUserModel pUser)
        {
            var client = GetCommunicationWrapper();
            return client.Post<GarletorUserModel>("/admin/user/SaveOnlyUser", pUser);
        }

        /// <summary>
        /// Both dates are sent in "yyyy-MM-dd HH:mm:ss" format. bool.ToString gives "True", so
        /// pIsActive is always sent as True.
        /// </summary>
        public static List<TimeAndAttendanceHistoryData> LoadTimeAndAttendanceAppData(DateTime pStartDate, DateTime pEndDate)
        {
            var client = GetCommunicationWrapper();
            return client.Get<List<TimeAndAttendanceHistoryData>>("/admin/user/LoadTimeAndAttendanceAppData?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pIsActive=" + true.ToString());
        }
        
        public static TimeAndAttendanceModel GetClockInOutPerUser(int pUserID)
        {
            var client = GetCommunicationWrapper();
            return client.Get<TimeAndAttendanceModel>("/admin/user/GetClockInOutPerUser?pUserID=" + pUserID.ToString());
        }

        public static DateTime GetServerDateTime()
        {
            var client = GetCommunicationWrapper();
            return client.Get<DateTime>("/utils/GetServerDateTime");
             
        }

        /// <summary>
        /// pUpdate is appended to the query string as "True" or "False".
        /// </summary>
        public static List<TimeAndAttendanceModel> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate)
        {
            var client = GetCommunicationWrapper();
            return client.Post<List<TimeAndAttendanceModel>>("/admin/user/SaveUserTimeAndAttendance?pUpdate=" + pUpdate.ToString(), pUserInfo);
        }

        public static bool UserOpenTableExists(int pUserID)
        {
            var client = GetCommunicationWrapper();
            return client.Get<bool>("/POSApp/UserOpenTableExists?pUserID=" + pUserID.ToString());
        }
    }
}
