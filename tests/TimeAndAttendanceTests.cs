using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DPUruNet;
using Infrastructure.Common.Models;
using TimeAndAttendance.Classes;
using TimeAndAttendance.Forms;
using Xunit;

namespace Tests
{
    public class TimeAndAttendanceTests
    {
        /// <summary>
        /// User IDs from the sample venue data. The tests expect user 1 to be a supervisor and the
        /// others not, user 3 to have an open table, UsersListView row 1 to be user 2 and
        /// EmployeeComboBox index 3 to be user 4.
        /// </summary>
        private const int Alice = 1, Ben = 2, Chloe = 3, Daniel = 4;

        /// <summary>The venue's employees, those named set up with the finger of the same index.</summary>
        private static List<GarletorUserModel> Enroll(params int[] pUserIDs)
        {
            List<GarletorUserModel> users = RequestsController.LoadAllUsers();
            for (int finger = 0; finger < pUserIDs.Length; finger++)
            {
                // A user ID missing from the list makes FindIndex return -1, and the indexer on
                // the next line then throws.
                int index = users.FindIndex(u => u.UserID == pUserIDs[finger]);
                // The FMD is built straight from Finger.Pixels through DPUruNet, skipping the
                // reader, so a later capture of the same finger index must match it. The finger is
                // the ID's position in pUserIDs: Enroll(Ben, Alice) gives user 2 finger 0 and user
                // 1 finger 1.
                users[index].FingerPrint = Fmd.SerializeXml(FeatureExtraction.CreateFmdFromRaw(Finger.Pixels(finger), 0, 0, Finger.Size, Finger.Size, 500, Constants.Formats.Fmd.ANSI).Data);
                // The list entry is replaced by the user the API returns. The whole list, enrolled
                // or not, goes back to the caller, so Capture is given every employee.
                users[index] = RequestsController.SaveOnlyUser(users[index]);
            }
            return users;
        }

        /// <summary>Clocks in or out with the finger; the dialog must close by itself.</summary>
        private static string ClockInOut(List<GarletorUserModel> pUsers, int pFinger)
        {
            // The finger is written on a background thread once no image is waiting, so it can be
            // placed while the dialog is already showing.
            Finger.PlaceInTurn(pFinger);
            var watch = Stopwatch.StartNew();
            // The condition is never true, so only the form closing itself ends the dialog early.
            // The 20-second fallback would still return, which is why the elapsed time is checked
            // next.
            string message = Dialog.Show(new Capture(false, pUsers), m => false);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "the dialog did not close after clocking");
            return message;
        }

        [Fact]
        public void One_CommunicationWrapper_sends_each_post_its_own_body_and_a_later_get_none()
        {
            using (new VenueApi())
            {
                var wrapper = new CommunicationWrapper();
                wrapper.Post<GarletorUserModel>("/admin/user/SaveOnlyUser", new GarletorUserModel { UserID = 9, UserName = "New" });

                // The second post on the same wrapper must return "Renamed", so its own body was
                // sent and not the first one's.
                Assert.Equal("Renamed", wrapper.Post<GarletorUserModel>("/admin/user/SaveOnlyUser", new GarletorUserModel { UserID = 9, UserName = "Renamed" }).UserName);
                Assert.Equal(5, wrapper.Get<List<GarletorUserModel>>("/dataTables/LoadAllUsers").Count);
            }
        }

        [Fact]
        public void Settings_refuses_a_bad_venue_ID_and_writes_good_input()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.json");
            // The file is deleted first, so any Settings.json that exists after a refused save
            // shows that the refused save wrote it.
            File.Delete(file);
            string refused = null, refusedURL = null;
            // The starting value true is overwritten by the first File.Exists check and then ORed
            // with the second, so it stays false only if neither refused save wrote the file.
            bool writtenWhenRefused = true;
            var settings = new Settings();

            Dialog.Show(settings, m => false, form =>
            {
                Dialog.Control(form, "VenueIDTextBox").Text = "0";
                Dialog.Control(form, "URLTextBox").Text = "http://127.0.0.1:5080";
                ((Button)Dialog.Control(form, "SaveButton")).PerformClick();
                // PerformClick runs the click handler at once on this thread, so the label already
                // holds the refusal text here.
                refused = Dialog.Control(form, "MessageLabel").Text;
                writtenWhenRefused = File.Exists(file);
                Dialog.Control(form, "VenueIDTextBox").Text = "12";
                Dialog.Control(form, "URLTextBox").Text = " ";
                ((Button)Dialog.Control(form, "SaveButton")).PerformClick();
                refusedURL = Dialog.Control(form, "MessageLabel").Text;
                writtenWhenRefused |= File.Exists(file);
                Dialog.Control(form, "URLTextBox").Text = "http://127.0.0.1:5080";
                ((Button)Dialog.Control(form, "SaveButton")).PerformClick();
            });

            Assert.Contains("Venue ID", refused);
            Assert.Contains("URL", refusedURL);
            Assert.False(writtenWhenRefused);
            // Only the third save, with venue ID 12 and a real URL, is expected to reach the
            // form's field and the file.
            Assert.Equal(12, settings._VENUEID);
            Assert.Equal(12, SettingsController.ReadFromJsonFile().VenueID);
            Assert.Equal("http://127.0.0.1:5080", SettingsController.ReadFromJsonFile().URL);
        }

        [Fact]
        public void Users_sets_up_a_fingerprint_that_identifies_that_finger_only()
        {
            using (new VenueApi())
            {
                List<GarletorUserModel> users = RequestsController.LoadAllUsers();
                // The dialog gets the same list instance, so the fingerprint it stores shows up in
                // users[1] afterwards.
                var dialog = new Users { _users = users };
                // Four placements of finger 0, each written once the reader has taken the one
                // before, cover however many scans the set-up takes, up to four.
                Finger.PlaceInTurn(0, 0, 0, 0);

                string message = Dialog.Show(dialog, m => m.EndsWith("set up"), form =>
                {
                    ((ListView)Dialog.Control(form, "UsersListView")).Items[1].Selected = true;
                    ((Button)Dialog.Control(form, "ScanButton")).PerformClick();
                });

                Assert.Equal("Ben Carter's fingerprint is set up", message);
                Assert.NotEmpty(users[1].FingerPrint);
                // The stored print must also be saved on the server, not only in the local list.
                Assert.Equal(users[1].FingerPrint, RequestsController.LoadAllUsers()[1].FingerPrint);
                Finger.PlaceInTurn(1);
                // Finger 1 must not match user 2's print, and the dialog must report that rather
                // than clock anyone in.
                Assert.Equal("Finger not recognised, try again", Dialog.Show(new Capture(false, users), m => m.StartsWith("Finger not")));
                Assert.StartsWith("Ben Carter clocked in at", ClockInOut(users, 0));
            }
        }

        [Fact]
        public void Capture_clocks_an_employee_in_then_out()
        {
            using (new VenueApi())
            {
                List<GarletorUserModel> users = Enroll(Ben);

                Assert.StartsWith("Ben Carter clocked in at", ClockInOut(users, 0));
                TimeAndAttendanceModel open = RequestsController.GetClockInOutPerUser(Ben);
                Assert.Equal(SqlDateTime.MinValue.Value, open.DateClockOut);
                Assert.StartsWith("Ben Carter clocked out at", ClockInOut(users, 0));

                // Once clocked out the user has no open record, so the call returns null.
                Assert.Null(RequestsController.GetClockInOutPerUser(Ben));
                // The range runs from midnight to one tick before the next midnight. Single fails
                // unless exactly one record was clocked in today, which proves the clock-out
                // updated the record rather than adding another.
                var today = RequestsController.LoadTimeAndAttendanceAppData(DateTime.Today, DateTime.Today.AddDays(1).AddTicks(-1)).Single();
                Assert.Equal("Ben Carter", today.UserName);
                Assert.True(today.DateClockOut >= today.DateClockIn);
            }
        }

        [Fact]
        public void Capture_refuses_to_clock_out_an_employee_with_open_tables()
        {
            using (new VenueApi())
            {
                List<GarletorUserModel> users = Enroll(Chloe);
                Assert.StartsWith("Chloe Davis clocked in at", ClockInOut(users, 0));
                Finger.PlaceInTurn(0);

                // Second scan of the same finger: user 3 is clocked in and has an open table, so
                // the clock-out must be refused.
                string message = Dialog.Show(new Capture(false, users), m => m.Contains("open tables"));

                Assert.Equal("Chloe Davis has open tables and cannot clock out", message);
                // The refused clock-out must leave the record open.
                Assert.NotNull(RequestsController.GetClockInOutPerUser(Chloe));
            }
        }

        [Fact]
        public void Supervisor_override_needs_a_supervisor_who_then_clocks_in_the_picked_employee()
        {
            using (new VenueApi())
            {
                // User 2 gets finger 0 and user 1, the supervisor, gets finger 1.
                List<GarletorUserModel> users = Enroll(Ben, Alice);
                Finger.PlaceInTurn(0);
                string refused = null;

                // In override mode the first scan, finger 0, belongs to a non-supervisor and must
                // be refused. When ConfirmButton's visibility changes, the hooked handler picks
                // combo index 3 and clicks Confirm.
                string message = Dialog.Show(new Capture(true, users), m =>
                {
                    // The condition runs on every 50 ms tick. The refused == null guard places
                    // finger 1 only once, on the first refusal.
                    if (refused == null && m.EndsWith("not a supervisor"))
                    {
                        refused = m;
                        Finger.Place(1);
                    }
                    return m.Contains("clocked in");
                }, form => ((Control)form).Controls.Find("ConfirmButton", true)[0].VisibleChanged += (s, e) =>
                {
                    ((ComboBox)Dialog.Control(form, "EmployeeComboBox")).SelectedIndex = 3;
                    ((Button)Dialog.Control(form, "ConfirmButton")).PerformClick();
                });

                Assert.Equal("Ben Carter is not a supervisor", refused);
                Assert.StartsWith("Daniel Evans clocked in at", message);
                Assert.NotNull(RequestsController.GetClockInOutPerUser(Daniel));
                // User 2 only scanned, so the override must not have clocked them in.
                Assert.Null(RequestsController.GetClockInOutPerUser(Ben));
            }
        }
    }
}
