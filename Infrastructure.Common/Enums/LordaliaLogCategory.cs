/*
 * Categories for log entries; General is the only value declared.
 */
namespace Infrastructure.Common.Enums
{
    public enum LordaliaLogCategory
    {
        General
    }
}
