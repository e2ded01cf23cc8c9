using System;

namespace LanvoNia
{
    public static class BalanceUtil
    {
        /// <summary>
        /// Returns a balance step from 0 up to 10. For example, with a goal of 60 min a week, 1
        /// week and 7 days, weeks is 1 and the target is 60. Spending 90 gives a factor of 50 and a
        /// step of 2. Anything at or below the goal gives 0 or a negative value.
        /// </summary>
        public static int GetPosition(int weeklyGoalMin, int numWeeks, double totalDays, int totalTimeSpentMin)
        {
            double weeks = totalDays / (numWeeks * 7);
            if (weeks == 0 || weeklyGoalMin == 0)
            {
                return 0;
            }
            int goalTimeMin = weeklyGoalMin * numWeeks; // Range since which balance is calculated
            double goalTimeMinPerDay = goalTimeMin * weeks; // Convert it back to daily basis so that an exact balance can be calculated + adding backlog
            double factor = (totalTimeSpentMin / goalTimeMinPerDay - 1) * 100; // -100 : - of goal time, 0: just-right, +100: + of goal time
            // Capped at 200 so over-achievement stops at a step of 10.
            double adjFactor = Math.Min(factor * weeks, 200);

            return (int)(Math.Floor(adjFactor / 10) / 2); 
        }
    }
}
