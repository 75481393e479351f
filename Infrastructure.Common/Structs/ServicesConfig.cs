namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// ServicesLinks.json beside the binaries: one address per API.
    /// </summary>
    public struct ServicesConfig
    {
        public string SHDAPI { get; set; }
        public string PMS2WEBAPI { get; set; }
        public string LOGSAPI { get; set; }
        public string SHORTURLAPI { get; set; }
        public string SEMPERAPI { get; set; }
    }
}
