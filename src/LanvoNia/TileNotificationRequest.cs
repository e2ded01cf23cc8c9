/*
 * Builds the content of the application's ShellTile from AppData. The number of open today tasks
 * picks a numbered background image, the overdue task count becomes the badge, and the first open
 * today task and its folder fill the back. The instance UpdateTile gathers these values and calls
 * the static UpdateTile only when any of them differs from the caller's cached values. It then
 * writes the new values back through the ref parameters, so the next call skips an unchanged tile.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;


namespace LanvoNia
{
    public class TileNotificationRequest : Request
    {
        public TileNotificationRequest(string ticket, AppData appData)
            : base(null, ticket, appData)
        {
        }

        public static void UpdateTile(string title, int todayTasksCount, int overdueTasksCount, Task task, Folder folder)
        {
            // Swaps the two special counts. -1 (no today tasks recorded) becomes 0, which shows
            // the prompt texts; 0 (none left open) becomes -1, which picks the Background_ image
            // and empty back text.
            if (todayTasksCount == -1)
            {
                todayTasksCount = 0;
            }
            else if (todayTasksCount == 0)
            {
                todayTasksCount = -1;
            }

            StandardTileData data = new StandardTileData
                {
                    Title = title,
                    BackgroundImage = new Uri(string.Format("/images/Background{0}.png",
                            (todayTasksCount == -1) ? "_" : todayTasksCount.ToString()), UriKind.Relative),
                    Count = overdueTasksCount,
                    BackContent = 
                            (task != null) ? task.Subject : 
                            (todayTasksCount == 0) ? "Select the six most important tasks" : 
                            string.Empty,
                    BackTitle = (folder != null) ? folder.Name : 
                            (todayTasksCount == 0) ? "P1 Tasks" : 
                            string.Empty
                };

            // Only the first tile in ActiveTiles is updated; the loop ends after one pass.
            foreach (ShellTile tile in ShellTile.ActiveTiles)
            {
                tile.Update(data);
                break;
            }
        }

        public void UpdateTile(int type, string title, ref int todayTasksCountCache, ref int overdueTasksCountCache, 
                ref Guid todayTaskIdCache)
        {
            Task task;
            Folder folder;
            int todayTasksCount = GetTodayTasksCount(type, out task, out folder);

            int overdueTasksCount = GetOverdueTasksCount();

            Guid todayTaskId = (task == null) ? Guid.Empty : task.Id;
            if ((todayTasksCount != todayTasksCountCache) || 
                (overdueTasksCount != overdueTasksCountCache) || 
                (todayTaskIdCache != todayTaskId))
            {
                UpdateTile(title, todayTasksCount, overdueTasksCount, task, folder);

                todayTasksCountCache = todayTasksCount;
                overdueTasksCountCache = overdueTasksCount;
                todayTaskIdCache = todayTaskId;
            }
        }

        /// <summary>
        /// Returns -1 when TodayTasks is null or none of its ids is in TaskCollection. Otherwise it
        /// counts open tasks: every open task for type 0, and for other types only those with no
        /// time spent today. The out values are the first task counted and its folder. For example,
        /// with A done, B open with time today and C open with none, type 0 gives 2 and B, and type
        /// 1 gives 1 and C.
        /// </summary>
        private int GetTodayTasksCount(int type, out Task task, out Folder folder)
        {
            task = null;
            folder = null;

            int todayTasksCount = -1;
            if (AppData.TodayTasks != null)
            {
                foreach (Guid id in AppData.TodayTasks.SixTaskIds)
                {
                    if (AppData.TaskCollection.ContainsKey(id))
                    {
                        if (todayTasksCount == -1)
                        {
                            todayTasksCount = 0;
                        }

                        Task todayTask = AppData.TaskCollection[id];
                        if (!todayTask.IsCompleted)
                        {
                            if (type == 0 || todayTask.TimeSpentToday == 0)
                            {
                                if (todayTasksCount++ == 0)
                                {
                                    task = AppData.TaskCollection[id];
                                    folder = AppData.FolderCollection[task.FolderId];
                                }
                            }
                        }
                    }
                }
            }

            return todayTasksCount;
        }

        private int GetOverdueTasksCount()
        {
            int count = 0;
            foreach (KeyValuePair<Guid, Task> keyValue in AppData.TaskCollection)
            {
                if (keyValue.Value.IsOverdue(AppData.Date))
                {
                    ++count;
                }
            }

            return count;
        }
    }
}
