/*
 * Enumerates five API names as plain enum values, numbered zero to four.
 */
namespace Infrastructure.Common.Enums
{
    public enum APIs
    {
        SHDAPI,
        PMS2,
        LOGS,
        LORDALIA,
        ShortURL
    }
}
