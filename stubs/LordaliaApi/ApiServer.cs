// Stand-in for the venue's web API (a server that is not part of this project). It answers the calls of
// the Time & Attendance program and of the Wrapper example on a loopback address, keeping the venue's
// employees and their clock-ins in memory.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;

namespace LordaliaApi
{
    public class ApiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly VenueData _venue;
        private readonly List<TimeAndAttendanceModel> _records = new List<TimeAndAttendanceModel>();

        /// <summary>pUrl: the loopback address to listen on; pVenueFile: the JSON file of the venue data.</summary>
        public ApiServer(string pUrl, string pVenueFile)
        {
            _listener.Prefixes.Add(pUrl.TrimEnd('/') + "/");
            _venue = JsonConvert.DeserializeObject<VenueData>(File.ReadAllText(pVenueFile));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                object reply;
                try
                {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    reply = Answer(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, context.Request.QueryString, body);
                }
                catch (Exception ex)
                {
                    status = ex is KeyNotFoundException ? 404 : 500;
                    reply = new { ex.Message };
                }

                byte[] json = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(json, 0, json.Length);
                context.Response.Close();
            }
        }

        private object Answer(string pRequest, System.Collections.Specialized.NameValueCollection pQuery, string pBody)
        {
            switch (pRequest)
            {
                case "GET /utils/IsRunning":
                    return true;

                case "GET /utils/GetServerDateTime":
                    return DateTime.Now;

                case "GET /dataTables/LoadAllUsers":
                    return _venue.Users;

                case "POST /admin/user/SaveOnlyUser":
                    var user = JsonConvert.DeserializeObject<GarletorUserModel>(pBody);
                    int index = _venue.Users.FindIndex(u => u.UserID == user.UserID);
                    if (index < 0)
                        _venue.Users.Add(user);
                    else
                        _venue.Users[index] = user;
                    return user;

                case "GET /admin/user/GetClockInOutPerUser":
                    int userID = int.Parse(pQuery["pUserID"]);
                    return _records.FirstOrDefault(r => r.UserID == userID && r.DateClockOut == SqlDateTime.MinValue.Value);

                case "POST /admin/user/SaveUserTimeAndAttendance":
                    var records = JsonConvert.DeserializeObject<List<TimeAndAttendanceModel>>(pBody);
                    foreach (var record in records)
                    {
                        if (bool.Parse(pQuery["pUpdate"]))
                            _records.RemoveAll(r => r.TimeAndAttendanceID == record.TimeAndAttendanceID);
                        else
                            record.TimeAndAttendanceID = _records.Select(r => r.TimeAndAttendanceID).DefaultIfEmpty(0).Max() + 1;
                        _records.Add(record);
                    }
                    return records;

                case "GET /admin/user/LoadTimeAndAttendanceAppData":
                    DateTime start = DateTime.ParseExact(pQuery["pStartDate"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    DateTime end = DateTime.ParseExact(pQuery["pEndDate"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    return _records.Where(r => r.DateClockIn >= start && r.DateClockIn <= end)
                        .Select(r => new TimeAndAttendanceHistoryData
                        {
                            TimeAndAttendanceID = r.TimeAndAttendanceID,
                            UserName = _venue.Users.FirstOrDefault(u => u.UserID == r.UserID)?.UserName,
                            DateClockIn = r.DateClockIn,
                            DateClockOut = r.DateClockOut
                        }).ToList();

                case "GET /POSApp/UserOpenTableExists":
                    return _venue.OpenTableUserIDs.Contains(int.Parse(pQuery["pUserID"]));

                default:
                    throw new KeyNotFoundException("No HTTP resource was found that matches the request URI '" + pRequest + "'.");
            }
        }

        /// <summary>The venue data file: its employees and the IDs of those with an open POS table.</summary>
        private class VenueData
        {
            public List<GarletorUserModel> Users { get; set; } = new List<GarletorUserModel>();
            public List<int> OpenTableUserIDs { get; set; } = new List<int>();
        }
    }
}
