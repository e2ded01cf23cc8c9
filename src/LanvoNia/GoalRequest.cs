/*
 * Saves goal changes through AppData first and only then sends them to the time recorder service.
 * Create, Update and Delete each run a local save; when it fails they report failure, when async
 * is false they report success without a service call, and otherwise they start the matching
 * service call. Each service call uses a new proxy whose UpdateGoalCompleted event is wired to
 * OnCompleted, so create, update and delete all report through that one event.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    /// <summary>
    /// Creates, updates and deletes goals, locally first and then on the service.
    /// </summary>
    public class GoalRequest : Request
    {
        public GoalRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        /// <summary>
        /// A failed local save reports failure and skips the service call.
        /// </summary>
        public void Create(Goal goal, bool async = true)
        {
            if (ModifyGoal(goal, true))
            {
                if (async)
                {
                    CreateAsync(goal);
                }
                else
                {
                    OnCompleted(true, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void CreateAsync(Goal goal)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateGoalCompleted += OnCompleted;
            proxy.CreateGoalAsync(Ticket, goal);
        }

        public void Update(Goal goal, bool async = true)
        {
            // Update saves the goal as given, with no merge from the stored copy.
            if (ModifyGoal(goal, false))
            {
                if (async)
                {
                    UpdateAsync(goal);
                }
                else
                {
                    // Success here means only that the local save worked; the service never sees
                    // this change.
                    OnCompleted(true, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void UpdateAsync(Goal goal)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateGoalCompleted += OnCompleted;
            proxy.UpdateGoalAsync(Ticket, goal);
        }

        public void Delete(Guid id, bool async = true)
        {
            // The id must already be a key in GoalCollection, since the goal is read from there
            // rather than passed in.
            Goal goal = AppData.GoalCollection[id];
            // Soft delete: the flag is saved locally before the service delete.
            goal.IsDeleted = true;
            if (ModifyGoal(goal, false))
            {
                if (async)
                {
                    DeleteAsync(goal);
                }
                else
                {
                    OnCompleted(true, null);
                }
            }
            else
            {
                OnCompleted(false, null);
            }
        }

        public void DeleteAsync(Goal goal)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateGoalCompleted += OnCompleted;
            // The service deletes by id alone, with the ticket passed after it.
            proxy.DeleteGoalAsync(goal.Id, Ticket);
        }

        /// <summary>
        /// isNew is true only from Create; Update and Delete pass false.
        /// </summary>
        private bool ModifyGoal(Goal goal, bool isNew)
        {
            return AppData.ModifyGoal(goal, isNew);
        }
    }
}
