/*
 * One bit per weekday, combinable: Monday | Wednesday is 0x0A; Min means none.
 */
using System;

namespace TimeRecorderSite.Models
{
    [Flags]
    public enum RecurrenceDayOfWeek
    {
        Min = 0x00,
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
        Max = 0x80
    }
}
