/*
 * Runs a phone background task that, when a network is available, syncs app data with a server. It
 * syncs if there are local changes, or if a resource-intensive run finds the last sync is 12 or
 * more hours old. OnInvoke starts SyncDataAsync. OnSyncDataCompleted records sync times and
 * uploads the objects returned by GetModifiedObjects(6) through a ModifiedRequest.
 * OnSaveModifiedData then starts a second sync. Each path ends in Completed, which updates the
 * tile and calls NotifyComplete.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Scheduler;
using LanvoNia;

namespace MelneRiaAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static, so the exception handler is subscribed once per process even if several agent
        /// instances are created.
        /// </summary>
        private static volatile bool _classInitialized;
        private AppSettings _appSettings;
        private AppData _appData;
        private System.Collections.Generic.List<ModificationInfo<object>> _modified;

        /// ScheduledAgent constructor, initializes the UnhandledException handler
        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;

                // The subscription is queued on the UI dispatcher rather than made directly in the
                // constructor.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    // Subscribe to the managed exception handler
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        protected override void OnInvoke(ScheduledTask task)
        {
            if (_appSettings == null)
                _appSettings = new AppSettings();

            // Data is rebuilt when missing or dated before today. The completion handler is
            // attached only to the new instance, so it is not subscribed twice.
            if (_appData == null || _appData.Date < DateTime.Today)
            {
                _appData = new AppData(DateTime.Today);
                _appData.Initialize(false);
                _appData.SyncDataCompleted += OnSyncDataCompleted;
            }

            // Null marks that this run has not uploaded yet. OnSyncDataCompleted uses it to tell
            // the first sync completion from the one after the upload.
            _modified = null;

            if (Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable)
            {
                // A periodic task with no changes skips syncing. A resource-intensive task whose
                // last sync was 13 hours ago syncs. Never having synced returns DateTime.MinValue,
                // so the gap is huge and a sync follows.
                bool doSync = _appData.GetModifiedObjects(-1).Count > 0 ||
                    (task is ResourceIntensiveTask && (DateTime.UtcNow - GetLastSyncDateTime(DateTime.MinValue)).TotalHours >= 12);
                // A true result returns early and leaves finishing to the callbacks. Otherwise
                // control falls through to Completed.
                if (doSync && _appData.SyncDataAsync(_appSettings.Ticket, _appSettings.FoldersSyncTime, _appSettings.TasksSyncTime))
                    return;
            }

            Completed();
        }

        private void OnSyncDataCompleted(bool succeeded, long foldersSyncTime, long tasksSyncTime)
        {
            if (succeeded)
            {
                // A negative time means no new value. The info is written only when at least one
                // time is usable.
                if (foldersSyncTime >= 0 || tasksSyncTime >= 0)
                    _appData.WriteBackgroundAgentInfo(foldersSyncTime, tasksSyncTime);

                // Non-null means this is the completion of the sync after the upload, so the run
                // finishes.
                if (_modified == null)
                {
                    _modified = _appData.GetModifiedObjects(6);
                    if (_modified.Count > 0)
                    {
                        ModifiedRequest req = new ModifiedRequest(
                            delegate(RequestResult result, object state)
                            {
                                // The closure carries the first sync's times into the save
                                // callback.
                                OnSaveModifiedData(result, state, foldersSyncTime, tasksSyncTime);
                            },
                            _appSettings.Ticket, _appData);
                        req.ExecuteAsync(_modified);
                        return;
                    }
                }
            }

            Completed();
        }

        private void OnSaveModifiedData(RequestResult result, object state, long foldersSyncTime, long tasksSyncTime)
        {
            if (result == RequestResult.Succeeded)
            {
                // Negative times are replaced with the stored settings values before the follow-up
                // sync.
                if (foldersSyncTime < 0)
                    foldersSyncTime = _appSettings.FoldersSyncTime;

                if (tasksSyncTime < 0)
                    tasksSyncTime = _appSettings.TasksSyncTime;

                _appData.InvalidateData(true);
                if (_appData.SyncDataAsync(_appSettings.Ticket, foldersSyncTime, tasksSyncTime))
                    return;
            }

            Completed();
        }

        private DateTime GetLastSyncDateTime(DateTime defaultValue)
        {
            long foldersSyncTime, tasksSyncTime;
            _appData.ReadBackgroundAgentInfo(out foldersSyncTime, out tasksSyncTime, false);
            // The later of the two stored values is used. Zero or negative means nothing was
            // recorded.
            long lastSyncTime = Math.Max(foldersSyncTime, tasksSyncTime);
            // The stored longs are treated as DateTime ticks.
            return lastSyncTime <= 0 ? defaultValue : new DateTime(lastSyncTime);
        }

        private void UpdateTile()
        {
            TileNotificationRequest req = new TileNotificationRequest(_appSettings.Ticket, _appData);
            int today = _appSettings.TodayTasksCount;
            int overdue = _appSettings.OverdueTasksCount;
            Guid todayId = _appSettings.TodayTaskId;
            // The counts and id are passed by ref, and whatever the request writes back is not
            // kept.
            req.UpdateTile(_appSettings.TileDisplayType, "MelneRia", ref today, ref overdue, ref todayId);
        }

        private void Completed()
        {
            // Call the UpdateTile method
            UpdateTile();
            // Called last, after the tile update, because it ends the agent's run.
            NotifyComplete();
        }
    }
}
