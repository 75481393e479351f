/*
 * Holds the venue number and server base URL and stores them as Settings.json in the application's
 * base directory. ReadFromJsonFile reads the file fresh on each call. A missing file yields a
 * default with an empty URL and venue 0, which makes the parameterless CommunicationWrapper
 * constructor throw.
 */
using Newtonsoft.Json;
using System.IO;

namespace TimeAndAttendance.Classes
{
    public class SettingsController

    {
        static string _JSONPATH = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Settings.json");
        public int VenueID { get; set; }
        public string URL { get; set; }

        public static void WriteToJsonFile(SettingsController pSettings)
        {
            string json = JsonConvert.SerializeObject(pSettings);

            File.WriteAllText(_JSONPATH, json);            
        }
               
        public static SettingsController ReadFromJsonFile()
        {
            if (File.Exists(_JSONPATH))
            {
                return JsonConvert.DeserializeObject<SettingsController>(File.ReadAllText(_JSONPATH));
            }
            else
            {
                return new SettingsController
                {
                    URL = "",
                    VenueID = 0
                };
            }
        }
    }
}
