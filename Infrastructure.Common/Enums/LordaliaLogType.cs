/*
 * Types for log entries; Error is the only value declared.
 */
namespace Infrastructure.Common.Enums
{
    public enum LordaliaLogType
    {
        Error
    }
}
