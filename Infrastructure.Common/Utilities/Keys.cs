namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// API keys sent in the request headers. Placeholders: the real keys are not part of the source.
    /// </summary>
    public static class Keys
    {
        public const string _SHDApiKey = "<API_KEY>";
        public const string _PMS2WEBAPIKey = "<API_KEY>";
        public const string _LOGSAPIKEY = "<API_KEY>";
        public const string _SEMPERAPIKEY = "<API_KEY>";
        public const string _SHORTURLAPIKEY = "<API_KEY>";
    }
}
