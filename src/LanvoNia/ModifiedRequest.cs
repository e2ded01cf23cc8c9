/*
 * Replays a list of pending modifications against the time recorder service, one at a time, on a
 * thread-pool thread. Each item is sent by the request class that matches its runtime type. That
 * request's completion callback starts the next item, so service calls run strictly in list order.
 * The failure count is passed through the lambdas instead of kept in a field. After the last item
 * the request completes once and passes the item count.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    public class ModifiedRequest : Request
    {
        public ModifiedRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        /// <summary>
        /// Returns at once; the walk starts on a thread-pool thread with the list as its state
        /// object.
        /// </summary>
        public void ExecuteAsync(List<ModificationInfo<object>> list)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Execute), list);
        }

        private void Execute(object state)
        {
            ExecuteNext(state as List<ModificationInfo<object>>, 0, 0);
        }

        /// <summary>
        /// Recursion runs through callbacks. Each item's request gets a handler that calls
        /// ExecuteNext with index + 1, so the next item is sent only after the previous service
        /// call reports back.
        /// </summary>
        private void ExecuteNext(List<ModificationInfo<object>> list, int index, int failureCount)
        {
            if (index < list.Count)
            {
                ModificationInfo<object> info = list[index];
                // Every type checks IsNew before IsDeleted, so an item that is both new and
                // deleted is sent as a create.
                if (info.Yours is Folder)
                {
                    Folder folder = (Folder) info.Yours;

                    FolderRequest request = new FolderRequest(
                        (result, _) => ExecuteNext(list, index + 1, Increment(failureCount, !(result == RequestResult.Succeeded))),
                            Ticket, AppData);

                    if (info.IsNew)
                    {
                        request.CreateAsync(folder);
                    }
                    else if (folder.IsDeleted)
                    {
                        request.DeleteAsync(folder);
                    }
                    else
                    {
                        request.UpdateAsync(folder);
                    }
                }
                else if (info.Yours is Goal)
                {
                    Goal goal = (Goal) info.Yours;

                    GoalRequest request = new GoalRequest(
                        (result, _) => ExecuteNext(list, index + 1, Increment(failureCount, !(result == RequestResult.Succeeded))),
                            Ticket, AppData);

                    if (info.IsNew)
                    {
                        request.CreateAsync(goal);
                    }
                    else if (goal.IsDeleted)
                    {
                        request.DeleteAsync(goal);
                    }
                    else
                    {
                        request.UpdateAsync(goal);
                    }
                }
                else if (info.Yours is Task)
                {
                    Task task = (Task) info.Yours;

                    TaskRequest request = new TaskRequest(
                        (result, _) => ExecuteNext(list, index + 1, Increment(failureCount, !(result == RequestResult.Succeeded))),
                            Ticket, AppData);

                    if (info.IsNew)
                    {
                        request.CreateAsync(task);
                    }
                    else if (task.IsDeleted)
                    {
                        request.DeleteAsync(task);
                    }
                    else
                    {
                        // Passing true makes a successful task update also send today's time
                        // spent.
                        request.UpdateAsync(task, true);
                    }
                }
                else if (info.Yours is TodayTasks)
                {
                    TodayTasks todayTasks = (TodayTasks) info.Yours;

                    TodayTasksRequest request = new TodayTasksRequest(
                        (result, _) => ExecuteNext(list, index + 1, Increment(failureCount, !(result == RequestResult.Succeeded))),
                            Ticket, AppData);

                    if (info.IsNew)
                    {
                        request.CreateAsync(todayTasks);
                    }
                    else if (todayTasks.IsDeleted)
                    {
                        request.DeleteAsync(todayTasks);
                    }
                    else
                    {
                        request.UpdateAsync(todayTasks);
                    }
                }
            }
            else
            {
                // Succeeds when at least one item succeeded. With 3 items and 1 failure, 1 < 3
                // gives true; with 3 failures, or with an empty list, it gives false.
                OnCompleted((list.Count > 0) && (failureCount < list.Count), null, list.Count);
            }
        }

        /// <summary>
        /// Adds one only when the flag is set: Increment(2, true) is 3, and Increment(2, false)
        /// stays 2.
        /// </summary>
        private int Increment(int failureCount, bool increment)
        {
            return failureCount + (increment ? 1 : 0);
        }

        /// <summary>
        /// Counts down a shared total with interlocked operations and completes once it reaches
        /// zero, succeeding only if no call failed.
        /// </summary>
        private void ExecuteCallback(bool succeeded, ref int failureCount, ref int count)
        {
            if (!succeeded)
            {
                Interlocked.Increment(ref failureCount);
            }
            if (Interlocked.Decrement(ref count) == 0)
            {
                OnCompleted(failureCount == 0, null);
            }
        }
    }
}
