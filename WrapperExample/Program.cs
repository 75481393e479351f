// Example of the Wrapper library: calls the web API that ServicesLinks.json beside it points at.
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Wrapper;

namespace WrapperExample
{
    public static class Program
    {
        public static void Main()
        {
            // Each call builds its own CommunicationWrapper for APIs.LORDALIA. The next line reads
            // users[0], so the service must return at least one user.
            var users = new CommunicationWrapper(APIs.LORDALIA).Get<List<GarletorUserModel>>("/dataTables/LoadAllUsers");
            Console.WriteLine("GET  /dataTables/LoadAllUsers: " + users.Count + " employees, the first " + users[0].UserName);

            // The rename changes only the object in memory. That object is then passed to Post as
            // the request's data.
            users[0].UserName += " (renamed)";
            var saved = new CommunicationWrapper(APIs.LORDALIA).Post<GarletorUserModel>("/admin/user/SaveOnlyUser", users[0]);
            Console.WriteLine("POST /admin/user/SaveOnlyUser: saved " + saved.UserName);

            // Any exception that Get raises for the unknown path is caught here and only its
            // message is printed, so Main still ends normally.
            try
            {
                new CommunicationWrapper(APIs.LORDALIA).Get<bool>("/no/such/path");
            }
            catch (Exception ex)
            {
                Console.WriteLine("GET  /no/such/path failed: " + ex.Message);
            }
        }
    }
}
