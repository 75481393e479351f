using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class WrapperTests
    {
        private static readonly string _servicesLinks = AppDomain.CurrentDomain.BaseDirectory + "ServicesLinks.json";

        [Fact]
        public void Request_goes_to_the_address_in_ServicesLinks_with_the_API_headers()
        {
            using (var api = new VenueApi())
            {
                // The test expects a LORDALIA wrapper to take its address from the SEMPERAPI entry
                // of this file.
                File.WriteAllText(_servicesLinks, "{ \"SEMPERAPI\": \"" + api.Url + "\" }");
                try
                {
                    var wrapper = new Wrapper.CommunicationWrapper(APIs.LORDALIA);
                    var users = wrapper.Get<List<GarletorUserModel>>("/dataTables/LoadAllUsers");
                    var saved = wrapper.Post<GarletorUserModel>("/admin/user/SaveOnlyUser", new GarletorUserModel { UserID = 9, UserName = "New" });
                    // Each call on one wrapper sends its own body, and a later GET none.
                    var renamed = wrapper.Post<GarletorUserModel>("/admin/user/SaveOnlyUser", new GarletorUserModel { UserID = 9, UserName = "Renamed" });

                    Assert.Equal(4, users.Count);
                    Assert.Equal("New", saved.UserName);
                    Assert.Equal("Renamed", renamed.UserName);
                    Assert.Equal(5, wrapper.Get<List<GarletorUserModel>>("/dataTables/LoadAllUsers").Count);
                }
                finally
                {
                    File.Delete(_servicesLinks);
                }
            }
        }

        [Fact]
        public void Without_ServicesLinks_the_hosting_variable_decides()
        {
            using (var api = new VenueApi())
            {
                // With no ServicesLinks.json present, the SHDAPI wrapper must find the server
                // through this variable.
                Environment.SetEnvironmentVariable("SHD_API_URI", api.Url);
                try
                {
                    Assert.True(new Wrapper.CommunicationWrapper(APIs.SHDAPI).Get<bool>("/utils/IsRunning"));
                }
                finally
                {
                    // Setting the variable to null removes it from the process, so later tests do
                    // not see this address.
                    Environment.SetEnvironmentVariable("SHD_API_URI", null);
                }
            }
        }

        [Fact]
        public void Error_replies_become_exceptions_carrying_the_exception_details()
        {
            using (var api = new VenueApi())
            {
                var notFound = Assert.Throws<Exception>(() => new Wrapper.CommunicationWrapper(APIs.LORDALIA, api.Url, 12, true).Get<bool>("/no/such/path"));
                var details = JObject.Parse(notFound.Message);
                Assert.Equal(404, (int)details["Code"]);
                Assert.Contains("/no/such/path", (string)details["Exception"]["Message"]);
            }

            // Nothing is expected to listen on port 1 of the loopback address. A failed connection
            // must still surface as the same JSON-carrying Exception, with Code 400.
            var unreachable = Assert.Throws<Exception>(() => new Wrapper.CommunicationWrapper(APIs.LORDALIA, "http://127.0.0.1:1", 12, false).Get<bool>("/utils/IsRunning"));
            Assert.Equal(400, (int)JObject.Parse(unreachable.Message)["Code"]);
        }
    }

    public class InfrastructureCommonTests
    {
        [Fact]
        public void Date_ranges_are_equal_by_their_dates_whatever_their_kind()
        {
            var start = new DateTime(2026, 12, 13, 9, 0, 0, DateTimeKind.Utc);
            var range = new ICalendarEventDateRange { StartDate = start, EndDate = start.AddHours(8) };

            // Only the start's Kind differs here. DateTime equality compares ticks and ignores
            // Kind, so the ranges must be equal.
            Assert.True(range.Equals((object)new ICalendarEventDateRange { StartDate = DateTime.SpecifyKind(start, DateTimeKind.Local), EndDate = start.AddHours(8) }));
            Assert.False(range.Equals(new ICalendarEventDateRange { StartDate = start, EndDate = start.AddHours(9) }));
            // Null, a range with another end, and an object of another type such as a DateTime
            // must all be unequal.
            Assert.False(range.Equals(null));
            Assert.False(range.Equals(start));
        }

        [Fact]
        public void CustomLogger_appends_one_line_with_venue_type_category_message_and_exception()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");
            // The log is deleted first, so Assert.Single proves the call appended exactly one
            // line.
            File.Delete(log);

            Logging.CustomLogger.CreateLog(12, LordaliaLogType.Error, "Could not save", new InvalidOperationException("boom"), false, LordaliaLogCategory.General);

            string line = Assert.Single(File.ReadAllLines(log));
            // The fields are tab-separated in the order venue ID, log type, category, message,
            // exception. The exception appears as its ToString text, which starts with the type
            // name and message.
            Assert.Contains("\t12\tError\tGeneral\tCould not save\tSystem.InvalidOperationException: boom", line);
        }
    }
}
