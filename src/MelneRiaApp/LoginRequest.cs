/*
 * Decides whether the user must log in, and renews the session ticket from saved credentials when
 * it is missing or has reached its lifetime. A successful login stores the new ticket and its UTC
 * time in AppSettings. Callbacks report success, a not-found failure, or that a fresh login is
 * required.
 */
using System;
using LanvoNia;

namespace MelneRiaApp
{
	public static class LoginRequest
	{
		/// <summary>
		/// Lifetime in hours, compared with the hours elapsed since TicketDateTime; a ticket issued
		/// 80 hours ago is expired.
		/// </summary>
		private const long TICKET_DURATION = 72;

		public delegate void LoginCompletedHandler(bool succeeded);
		public delegate void LoginRequiredHandler();

		/// <summary>
		/// True only when there is no usable ticket and no saved user name; with a saved user name,
		/// LoginAsync can renew the ticket without asking.
		/// </summary>
		public static bool IsLoginRequired()
		{
			if (string.IsNullOrEmpty(App.AppSettings.Ticket) ||
				(DateTime.UtcNow - App.AppSettings.TicketDateTime).TotalHours >= TICKET_DURATION)
			{
				if (string.IsNullOrEmpty(App.AppSettings.UserName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True means the current ticket is still valid and no callback runs. False means no user
		/// name is saved. Null means a login was started and one callback will report its outcome.
		/// </summary>
		public static bool? LoginAsync(LoginCompletedHandler loginCompleted, LoginRequiredHandler loginRequired)
		{
			if (string.IsNullOrEmpty(App.AppSettings.Ticket) ||
				(DateTime.UtcNow - App.AppSettings.TicketDateTime).TotalHours >= TICKET_DURATION)
			{
				if (!string.IsNullOrEmpty(App.AppSettings.UserName))
				{
					TimeRecorderService service = new TimeRecorderService();
					service.LoginCompleted += delegate(string ticket, Exception e)
					{
						if (!string.IsNullOrEmpty(ticket))
						{
							App.AppSettings.Ticket = ticket;
							App.AppSettings.TicketDateTime = DateTime.UtcNow;
							App.AppSettings.Save();
							loginCompleted(true);
						}
						else if (TimeRecorderServiceUtil.IsHttpNotFound(e))
						{
							loginCompleted(false);
						}
						else
						{
							loginRequired();
						}
					};
					service.LoginAsync(App.AppSettings.UserName, App.AppSettings.Password);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
			return null;
		}
	}
}
