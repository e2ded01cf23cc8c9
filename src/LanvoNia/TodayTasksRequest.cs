/*
 * Handles TodayTasks records the same way folders are handled. Each change is stored in AppData
 * first, and a failed store completes with false. With async true, the change is then sent to the
 * time recorder service. Every service call goes through CreateTimeRecorderService, so the
 * update-completed event reports completion for create, update and delete alike.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    public class TodayTasksRequest : Request
    {
        public TodayTasksRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        public void Create(TodayTasks todayTasks, bool async = true)
        {
            if (ModifyTodayTasks(todayTasks, true))
            {
                if (async)
                {
                    CreateAsync(todayTasks);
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

        /// <summary>
        /// Calls only the service and leaves AppData to Create, which lets ModifiedRequest replay
        /// an already stored record through this method.
        /// </summary>
        public void CreateAsync(TodayTasks todayTasks)
        {
            TimeRecorderService proxy = CreateTimeRecorderService();
            proxy.CreateTodayTasksAsync(Ticket, todayTasks);
        }

        public void Update(TodayTasks todayTasks, bool async = true)
        {
            // Unlike FolderRequest.Update, nothing is merged from the stored copy; the passed
            // object is stored as given.
            if (ModifyTodayTasks(todayTasks, false))
            {
                if (async)
                {
                    UpdateAsync(todayTasks);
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

        public void UpdateAsync(TodayTasks todayTasks)
        {
            TimeRecorderService proxy = CreateTimeRecorderService();
            proxy.UpdateTodayTasksAsync(Ticket, todayTasks);
        }

        public void Delete(TodayTasks todayTasks, bool async = true)
        {
            // Changes the caller's object before storing it, so the flag stays set even if the
            // store fails.
            todayTasks.IsDeleted = true;
            if (ModifyTodayTasks(todayTasks, false))
            {
                if (async)
                {
                    DeleteAsync(todayTasks);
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

        public void DeleteAsync(TodayTasks todayTasks)
        {
            TimeRecorderService proxy = CreateTimeRecorderService();
            // The service identifies the record by its Date, not by an id.
            proxy.DeleteTodayTasksAsync(todayTasks.Date, Ticket);
        }

        private bool ModifyTodayTasks(TodayTasks todayTasks, bool isNew)
        {
            return AppData.ModifyTodayTasks(todayTasks, isNew);
        }

        private TimeRecorderService CreateTimeRecorderService()
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateTodayTasksCompleted += OnCompleted;

            return proxy;
        }
    }
}
