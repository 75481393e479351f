/*
 * Plain data holder for an employee group's ID, name, responsible employee, active flag, member
 * IDs and saved flag.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.Models
{
    public class GarletorEmployeeGroupModel
    {
        public bool Saved { get; set; }

        public int EmployeeGroupID { get; set; } = -1;

        public string EmployeeGroupName { get; set; } = string.Empty;

        public int ResponsibleEmployeeID { get; set; } = -1;

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Starts as an empty list, so members can be added without a null check.
        /// </summary>
        public List<int> EmployeeIDs { get; set; } = new List<int>();
    }
}
