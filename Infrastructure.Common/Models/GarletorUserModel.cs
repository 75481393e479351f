namespace Infrastructure.Common.Models
{
    public class GarletorUserModel
    {
        public int UserID { get; set; }

        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// The enrolled fingerprint template as the reader SDK's XML; empty until one is set up.
        /// </summary>
        public string FingerPrint { get; set; } = string.Empty;

        public bool IsSupervisor { get; set; }
    }
}
