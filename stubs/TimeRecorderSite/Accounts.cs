// A stand-in (replacement) for the TimeRecorderService web service: its users, their sign-up and
// login, and the tickets that every other call carries, kept in memory while the service runs.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using LanvoNia;

namespace TimeRecorderSite
{
    /// <summary>
    /// The users and their tickets. Callers hold the lock on this object.
    /// </summary>
    public class Accounts
    {
        #region Sign-up results (the values MelneRiaApp.SignUpRequest.Status names)

        private const int SUCCESS = 0;
        private const int INVALID_USER_NAME = 1;
        private const int INVALID_PASSWORD = 2;
        private const int INVALID_EMAIL = 5;
        private const int DUPLICATE_USER_NAME = 6;
        private const int DUPLICATE_EMAIL = 7;

        #endregion

        private const int MAX_USER_NAME_LENGTH = 50;
        private const int MIN_PASSWORD_LENGTH = 6;

        private readonly List<Account> _users = new List<Account>();
        private readonly Dictionary<string, Account> _tickets = new Dictionary<string, Account>();
        private long _lastTime;

        /// <summary>
        /// The server's time in ticks, later than every earlier answer, so that a change is never
        /// stamped with the time of a sync that did not include it.
        /// </summary>
        public long Now()
        {
            _lastTime = Math.Max(_lastTime + 1, DateTime.UtcNow.Ticks);
            return _lastTime;
        }

        /// <summary>
        /// Checks the user name, password and e-mail address, then creates the user with the root
        /// folder and the five category folders.
        /// </summary>
        public int SignUp(SignUpInfo info, long now)
        {
            MailAddress address;
            if (string.IsNullOrEmpty(info.UserName) || info.UserName.Length > MAX_USER_NAME_LENGTH || info.UserName.Any(char.IsWhiteSpace))
                return INVALID_USER_NAME;
            if (info.Password == null || info.Password.Length < MIN_PASSWORD_LENGTH)
                return INVALID_PASSWORD;
            if (!MailAddress.TryCreate(info.Email, out address) || address.Address != info.Email)
                return INVALID_EMAIL;
            if (_users.Any(user => string.Equals(user.UserName, info.UserName, StringComparison.OrdinalIgnoreCase)))
                return DUPLICATE_USER_NAME;
            if (_users.Any(user => string.Equals(user.Email, info.Email, StringComparison.OrdinalIgnoreCase)))
                return DUPLICATE_EMAIL;

            _users.Add(new Account(info, now));
            return SUCCESS;
        }

        /// <summary>
        /// A new ticket for the user; null when the user name or password is wrong.
        /// </summary>
        public string Login(LoginInfo info)
        {
            Account account = _users.FirstOrDefault(user => string.Equals(user.UserName, info.UserName, StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != info.Password)
                return null;

            string ticket = Guid.NewGuid().ToString("N");
            _tickets.Add(ticket, account);
            return ticket;
        }

        /// <summary>
        /// The ticket's user; null when the ticket is missing or unknown.
        /// </summary>
        public Account GetAccount(string ticket)
        {
            Account account;
            return ticket != null && _tickets.TryGetValue(ticket, out account) ? account : null;
        }
    }
}
