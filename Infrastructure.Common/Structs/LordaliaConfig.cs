namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The machine's LordaliaConfig.json, one folder above the binaries.
    /// </summary>
    public struct LordaliaConfig
    {
        public string SHD2WEB { get; set; }
        public string PMS2Web { get; set; }
        public string ShortURLAPI { get; set; }
    }
}
