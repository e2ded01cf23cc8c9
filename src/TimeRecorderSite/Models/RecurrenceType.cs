/*
 * Recurrence kinds; None is zero, so it is the default value.
 */
namespace TimeRecorderSite.Models
{
    public enum RecurrenceType
    {
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
