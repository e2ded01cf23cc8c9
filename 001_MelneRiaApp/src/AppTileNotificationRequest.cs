using System;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using LanvoNia;

namespace MelneRiaApp
{
	public class AppTileNotificationRequest : TileNotificationRequest
	{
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

			bool hasUpdated1 = (settings.TodayTasksCount != today_tasks_count);
			bool hasUpdated2 = (settings.OverdueTasksCount != overdue_tasks_count);
			bool hasUpdated3 = (settings.TodayTaskId != today_task_id);
			// A null push URI is stored as an empty string so that it can be compared with the
			// saved DeviceUri.
			string deviceUri1 = (notificationURI == null) ? string.Empty : notificationURI.ToString();
			bool hasUpdated4 = (settings.DeviceUri != deviceUri1);

			if (hasUpdated1)
			{
				settings.TodayTasksCount = today_tasks_count;
			}
			if (hasUpdated2)
			{
				settings.OverdueTasksCount = overdue_tasks_count;
			}
			if (hasUpdated3)
			{
				settings.TodayTaskId = today_task_id;
			}
			if (hasUpdated4)
			{
				// The server is told about the device only when the push URI has changed.
				UpdateNotificationAsync(deviceUri1);
			}
			if (hasUpdated4 || hasUpdated1 || hasUpdated2 || hasUpdated3)
			{
				settings.Save();
			}
		}

		public Uri GetNotificationURI(string channelName, ref string uriCache)
		{
			Uri deviceUri = GetPushNotificationURI(channelName, TimeRecorderService.GetBaseHost());
			if (deviceUri != null)
			{
				uriCache = deviceUri.ToString();
			}
			return deviceUri;
		}

		public string UpdateNotificationAsync(string deviceUri, string channelName)
		{
			if (string.IsNullOrEmpty(deviceUri))
			{
				Uri deviceUri1 = GetPushNotificationURI(channelName, TimeRecorderService.GetBaseHost());
				if (deviceUri1 != null)
				{
					deviceUri = deviceUri1.ToString();
				}
			}
			if (!string.IsNullOrEmpty(deviceUri))
			{
				TimeRecorderService service = new TimeRecorderService();
				// The local UTC offset is sent along so the server can work out the user's day.
				service.UpdateTileNotificationAsync(Ticket, DateTime.Now - DateTime.UtcNow, deviceUri);
			}
			return deviceUri;
		}

		// Local helpers

		private void UpdateNotificationAsync(string deviceUri)
		{
			string deviceUri1 = UpdateNotificationAsync(deviceUri, App.ChannelName);
			App.AppSettings.DeviceUri = deviceUri1;
		}

		private Uri GetPushNotificationURI(string channelName, Uri baseUri)
		{
			// Push Notification disabled
			return null;
		}
	}
}
