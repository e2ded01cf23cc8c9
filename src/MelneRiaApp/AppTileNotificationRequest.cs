/*
 * Refreshes the live-tile counters held in AppSettings and keeps the push-notification device URI
 * registered with the time recorder service. SendNotificationAsync hands the cached today and
 * overdue counts and the today task id to the base UpdateTile by reference. It compares the
 * results with settings, writes back only what changed and saves once. The URI path runs through
 * GetNotificationURI and UpdateNotificationAsync, which calls the service only with a non-empty
 * URI; GetPushNotificationURI returns null, so no URI is obtained.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using LanvoNia;

namespace MelneRiaApp
{
	public class AppTileNotificationRequest : TileNotificationRequest
	{
		/// <summary>
		/// The base request gets the stored ticket and the shared AppData.
		/// </summary>
		public AppTileNotificationRequest() : base(App.AppSettings.Ticket, App.AppData)
		{
		}

		public void SendNotificationAsync()
		{
			AppSettings settings = App.AppSettings;
			// current data
			int today_tasks_count = settings.TodayTasksCount;
			int overdue_tasks_count = settings.OverdueTasksCount;
			Guid today_task_id = settings.TodayTaskId;
			// ask for latest data
			base.UpdateTile(settings.TileDisplayType, AppResources.AppName, ref today_tasks_count, ref overdue_tasks_count, ref today_task_id);
			string deviceUri = settings.DeviceUri;
			Uri notificationURI = GetNotificationURI(App.ChannelName, ref deviceUri);

			bool hasUpdatedTodayTasksCount = (settings.TodayTasksCount != today_tasks_count);
			bool hasUpdatedOverdueTasksCount = (settings.OverdueTasksCount != overdue_tasks_count);
			bool hasUpdatedTodayTaskId = (settings.TodayTaskId != today_task_id);
			// A missing URI becomes an empty string, so a stored non-empty DeviceUri counts as
			// changed and is cleared through UpdateNotificationAsync.
			string newDeviceUri = (notificationURI == null) ? string.Empty : notificationURI.ToString();
			bool hasUpdatedDeviceUri = (settings.DeviceUri != newDeviceUri);

			if (hasUpdatedTodayTasksCount)
			{
				settings.TodayTasksCount = today_tasks_count;
			}
			if (hasUpdatedOverdueTasksCount)
			{
				settings.OverdueTasksCount = overdue_tasks_count;
			}
			if (hasUpdatedTodayTaskId)
			{
				settings.TodayTaskId = today_task_id;
			}
			if (hasUpdatedDeviceUri)
			{
				UpdateNotificationAsync(newDeviceUri);
			}
			// Settings are saved once, and only when at least one value changed.
			if (hasUpdatedDeviceUri || hasUpdatedTodayTasksCount || hasUpdatedOverdueTasksCount || hasUpdatedTodayTaskId)
			{
				settings.Save();
			}
		}

		/// <summary>
		/// uriCache keeps its old value when no URI is obtained.
		/// </summary>
		public Uri GetNotificationURI(string channelName, ref string uriCache)
		{
			Uri deviceUri = GetPushNotificationURI(channelName, TimeRecorderService.GetBaseHost());
			if (deviceUri != null)
			{
				uriCache = deviceUri.ToString();
			}
			return deviceUri;
		}

		/// <summary>
		/// An empty deviceUri triggers a fresh lookup, and the service is only called with a
		/// non-empty URI. The local offset from UTC is sent along with it, about +2 hours in a
		/// UTC+2 zone. The URI is returned even when still empty, for storing.
		/// </summary>
		public string UpdateNotificationAsync(string deviceUri, string channelName)
		{
			if (string.IsNullOrEmpty(deviceUri))
			{
				Uri pushNotificationUri = GetPushNotificationURI(channelName, TimeRecorderService.GetBaseHost());
				if (pushNotificationUri != null)
				{
					deviceUri = pushNotificationUri.ToString();
				}
			}
			if (!string.IsNullOrEmpty(deviceUri))
			{
				TimeRecorderService service = new TimeRecorderService();
				service.UpdateTileNotificationAsync(Ticket, DateTime.Now - DateTime.UtcNow, deviceUri);
			}
			return deviceUri;
		}

		// Local helpers

		private void UpdateNotificationAsync(string deviceUri)
		{
			// Whatever the lookup produced is stored, so an empty result clears DeviceUri.
			App.AppSettings.DeviceUri = UpdateNotificationAsync(deviceUri, App.ChannelName);
		}

		private Uri GetPushNotificationURI(string channelName, Uri baseUri)
		{
			// Push Notification disabled
			return null;
		}
	}
}
