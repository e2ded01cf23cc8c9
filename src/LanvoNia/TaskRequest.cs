/*
 * Keeps tasks in AppData and in the time recorder service in step. Each operation first changes
 * the local store, then may call the service, and reports through the base OnCompleted.
 * GenerateRecurringTask runs on the synchronous paths of Create, Update and Delete and in the
 * completion update; it adds the next occurrence when a recurring child is completed or deleted.
 * Service callbacks chain further calls, such as sending today's time spent after a create or
 * update, and the time-spent and completion callbacks set the task's local flag to whether the
 * service call failed. A second constructor serves loading and reports through LoadTasksCompleted.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    public class TaskRequest : Request
    {
        public delegate void LoadTasksCompletedHandler(Task[] tasks);
        public event LoadTasksCompletedHandler LoadTasksCompleted;

        public TaskRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        /// <summary>
        /// Uses a null completion handler and subscribes the load handler instead.
        /// </summary>
        public TaskRequest(LoadTasksCompletedHandler handler, string ticket, AppData appData)
            : this((CompletedHandler) null, ticket, appData)
        {
            LoadTasksCompleted += handler;
        }

        /// <summary>
        /// Makes no service call. UpdateTimeLog adds the increment to the log for AppData.Date and
        /// returns whether that log already existed, which picks the update or create variant. Both
        /// variants are called with isLocal false, so only AppData changes.
        /// </summary>
        public void UpdateTimeSpentAsync(Guid id, double timeSpentIncrement)
        {
            Task task = AppData.TaskCollection[id];
            bool hasTimeLogForToday = task.UpdateTimeLog(AppData.Date, timeSpentIncrement);
            if (hasTimeLogForToday)
            {
                UpdateTimeSpent(task, false);
            }
            else
            {
                CreateTimeSpent(task, false);
            }
        }

        /// <summary>
        /// With isLocal false, the task is only stored and marked not local. With isLocal true, the
        /// method also sends the log's date, today's time and the task total to the service, and
        /// marks the task local if that call fails. A failed store still completes as succeeded,
        /// without the task.
        /// </summary>
        private void CreateTimeSpent(object state, bool isLocal)
        {
            Task task = state as Task;
            if (ModifyTask(task, false))
            {
                if (!isLocal)
                {
                    task.SetIsLocal(isLocal);
                    OnCompleted(true, null, task);
                }
                else
                {
                    TimeLog timeLog = task.GetTimeLog(AppData.Date);
                    TimeRecorderService proxy = new TimeRecorderService();
                    proxy.UpdateTaskCompleted += (succeeded, e) =>
                        {
                            task.SetIsLocal(!succeeded);
                            OnCompleted(succeeded, e, task);
                        };
                    proxy.CreateTaskTimeSpentAsync(Ticket, task.Id, timeLog.Date, task.TimeSpent, timeLog.TimeSpent);
                }
            }
            else
            {
                OnCompleted(true, null);
            }
        }

        private void UpdateTimeSpent(object state, bool isLocal)
        {
            Task task = state as Task;
            if (ModifyTask(task, false))
            {
                if (!isLocal)
                {
                    task.SetIsLocal(isLocal);
                    OnCompleted(true, null, task);
                }
                else
                {
                    TimeLog timeLog = task.GetTimeLog(AppData.Date);
                    // With no log for the current date, nothing is sent and the request completes
                    // as succeeded.
                    if (timeLog != null)
                    {
                        TimeRecorderService proxy = new TimeRecorderService();
                        proxy.UpdateTaskCompleted += (succeeded, e) =>
                            {
                                task.SetIsLocal(!succeeded);
                                OnCompleted(succeeded, e, task);
                            };
                        // Unlike the create variant, this sends AppData.Date instead of the log's
                        // own Date.
                        proxy.UpdateTaskTimeSpentAsync(Ticket, task.Id, AppData.Date, task.TimeSpent, timeLog.TimeSpent);
                    }
                    else
                    {
                        OnCompleted(true, null, task);
                    }
                }
            }
            else
            {
                OnCompleted(true, null);
            }
        }

        public void UpdateIsCompletedAsync(Guid id, bool isCompleted)
        {
            // Goes ahead only when the completed state implied by date differs from the task's
            // current one. Otherwise it completes with false and stores nothing.
            DateTime date = isCompleted ? AppData.Date : DateTimeEx.MinValue;
            Task task = AppData.TaskCollection[id];
            if (task.IsCompleted != Task.IsTaskCompleted(date))
            {
                task.CompletedDate = date.ToUniversalTime();

                UpdateIsCompleted(task, false);
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        /// <summary>
        /// With isLocal true, recurrence generation is skipped and the completed date and
        /// recurrence parent go to the service. With isLocal false, recurrences are generated and
        /// the task is stored only locally. Every branch completes with true; a failed service call
        /// shows only through e and the task's local flag.
        /// </summary>
        private void UpdateIsCompleted(object state, bool isLocal)
        {
            Task task = state as Task;
            if (isLocal || GenerateRecurringTask(task))
            {
                if (ModifyTask(task, false))
                {
                    if (!isLocal)
                    {
                        task.SetIsLocal(isLocal);
                        OnCompleted(true, null, task);
                    }
                    else
                    {
                        TimeRecorderService proxy = new TimeRecorderService();
                        proxy.UpdateTaskCompleted += (succeeded, e) =>
                            {
                                task.SetIsLocal(!succeeded);
                                OnCompleted(true, e, task);
                            };
                        proxy.UpdateTaskCompletedDateAsync(Ticket, task.Id, task.RecurrenceParent, task.CompletedDate);
                    }
                }
                else
                {
                    OnCompleted(true, null, task);
                }
            }
            else
            {
                OnCompleted(true, null, task);
            }
        }

        /// <summary>
        /// Returns false only when storing a generated or changed task fails; every other path
        /// returns true.
        /// </summary>
        private bool GenerateRecurringTask(Task task)
        {
            if (task.IsRecurringMasterTask)
            {
                // Generates the first occurrence when the master was never processed, was
                // processed before its start date, or has a stored copy that starts later than
                // this one, as when the start date is moved earlier.
                if ((task.RecurrenceProcessedDate == DateTimeEx.MinValue) ||
                    (task.RecurrenceProcessedDate < task.StartDate) ||
                    ((AppData.TaskCollection.ContainsKey(task.Id)) &&
                        AppData.TaskCollection[task.Id].StartDate > task.StartDate))
                {
                    return ModifyTask(task.CreateRecurringTask(task.StartDate), true);
                }

                // Otherwise the processed date is snapped back to the latest occurrence not after
                // it. With occurrences on days 0, 7 and 14 and a processed date of day 10, max
                // ends at day 7. This change is not stored here.
                DateTime next = task.StartDate;
                DateTime max = next;
                while (next <= task.RecurrenceProcessedDate)
                {
                    max = next;
                    next = task.Recurrence.GetNextOccurrence(next);
                }
                if ((max != task.RecurrenceProcessedDate))
                {
                    task.RecurrenceProcessedDate = max;
                }
            }
            else if (task.IsRecurringTask)
            {
                if (task.IsCompleted || task.IsDeleted)
                {
                    Task masterTask = AppData.TaskCollection[task.RecurrenceParent];
                    // Only the latest generated occurrence, one starting on or after the master's
                    // processed date, triggers the next one, so closing an older occurrence adds
                    // nothing.
                    if (task.StartDate >= masterTask.RecurrenceProcessedDate)
                    {
                        Task nextTask = masterTask.GetNextRecurringTask(task);
                        if (nextTask != null)
                        {
                            if (!ModifyTask(nextTask, true))
                            {
                                return false;
                            }

                            // The master is stored after the new occurrence; if either store
                            // fails, the whole call returns false.
                            if (!ModifyTask(masterTask, false))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public void LoadAsync(Guid folderId)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.GetTasksCompleted += OnGetTasks;
            // Requests the full date range, from DateTimeEx.MinValue to MaxValue, for one folder,
            // passing the current date and AppData.TaskDataVersion.
            proxy.GetTasksAsync(Ticket, DateTimeEx.MinValue, DateTimeEx.MaxValue, AppData.Date, folderId, AppData.TaskDataVersion);
        }

        /// <summary>
        /// The exception is not passed on; listeners receive only the tasks array.
        /// </summary>
        private void OnGetTasks(Task[] tasks, Exception e)
        {
            if (LoadTasksCompleted != null)
            {
                LoadTasksCompleted(tasks);
            }
        }

        public void Create(Task task, bool async = true)
        {
            if (ModifyTask(task, true))
            {
                // Because of short-circuiting, recurrence generation runs only when async is
                // false, and the async path only sends the create. Update and Delete follow the
                // same pattern.
                if (async || GenerateRecurringTask(task))
                {
                    if (async)
                    {
                        CreateAsync(task);
                    }
                    else
                    {
                        OnCompleted(true, null, task);
                    }
                }
                else
                {
                    OnCompleted(false, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void CreateAsync(Task task)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            // After a successful create, a task with time spent today gets a second call to record
            // that time, and that call reports completion instead.
            proxy.UpdateTaskCompleted += (succeeded, e) =>
                {
                    if (succeeded && task.TimeSpentToday > 0)
                    {
                        CreateTimeSpent(task, true);
                    }
                    else
                    {
                        OnCompleted(succeeded, e, task);
                    }
                };
            proxy.CreateTaskAsync(Ticket, task);
        }

        public void Update(Task task, bool async = true)
        {
            // Carries the stored time log into the incoming task before the comparison and the
            // store.
            task.MergeTimeLogFrom(AppData.TaskCollection[task.Id]);

            // Measured before the task is stored, so it compares against the copy AppData held
            // before this update.
            bool hasTimeSpentChanged = HasTimeSpentChanged(task);
            if (async || GenerateRecurringTask(task))
            {
                if (ModifyTask(task, false))
                {
                    if (async)
                    {
                        UpdateAsync(task, hasTimeSpentChanged);
                    }
                    else
                    {
                        OnCompleted(true, null, task);
                    }
                }
                else
                {
                    OnCompleted(false, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void UpdateAsync(Task task, bool hasTimeSpentChanged)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateTaskCompleted += (succeeded, e) =>
            {
                if (succeeded && hasTimeSpentChanged)
                {
                    UpdateTimeSpent(task, true);
                }
                else
                {
                    OnCompleted(succeeded, e, task);
                }
            };
            proxy.UpdateTaskAsync(Ticket, task);
        }

        /// <summary>
        /// Compares TimeSpentToday with the stored copy's log for AppData.Date. 30 against a stored
        /// 30 gives 0 and false; with no stored log for today, 15 gives true and 0 gives false.
        /// </summary>
        private bool HasTimeSpentChanged(Task task)
        {
            int timeSpent = task.TimeSpentToday;

            TimeLog[] timeLog = AppData.TaskCollection[task.Id].TimeLog;
            if (timeLog != null)
            {
                foreach (TimeLog log in timeLog)
                {
                    if (log.Date == AppData.Date)
                    {
                        timeSpent = task.TimeSpentToday - log.TimeSpent;
                        break;
                    }
                }
            }

            return timeSpent != 0;
        }

        public void Delete(Guid id, bool async = true)
        {
            Task task = AppData.TaskCollection[id];
            // Deletion is a flag; on the synchronous path GenerateRecurringTask then sees
            // IsDeleted and can add the next occurrence of a recurring task.
            task.IsDeleted = true;
            if (async || GenerateRecurringTask(task))
            {
                if (ModifyTask(task, false))
                {
                    if (async)
                    {
                        DeleteAsync(task);
                    }
                    else
                    {
                        OnCompleted(true, null, task);
                    }
                }
                else
                {
                    OnCompleted(false, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void DeleteAsync(Task task)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateTaskCompleted += (succeeded, e) => OnCompleted(succeeded, e, task);
            // Sends the recurrence parent along with the id, ahead of the ticket.
            proxy.DeleteTaskAsync(task.Id, task.RecurrenceParent, Ticket);
        }

        private bool ModifyTask(Task task, bool isNew)
        {
            return AppData.ModifyTask(task, isNew);
        }
    }
}
