/*
 * Request is a base for operations that keep a ticket and AppData for subclasses and report back
 * through one callback. A subclass calls OnCompleted, which turns its success flag into a
 * RequestResult and passes an optional state object through.
 */
using System;

namespace LanvoNia
{
    public class Request
    {
        public delegate void CompletedHandler(RequestResult result, object state);
        /// <summary>
        /// The event is private, so the handler given to the constructor is the only subscriber; it
        /// stays null only when that handler was null.
        /// </summary>
        event CompletedHandler Completed;

        protected string Ticket { get; set; }
        protected AppData AppData { get; set; }

        public Request(CompletedHandler handler, string ticket, AppData appData)
        {
            Completed += handler;
            this.Ticket = ticket;
            this.AppData = appData;
        }

        protected void OnCompleted(bool succeeded, Exception e)
        {
            OnCompleted(succeeded, e, null);
        }

        protected void OnCompleted(bool succeeded, Exception e, object state)
        {
            if (Completed != null)
            {
                // The Exception argument is not forwarded; the handler sees only Succeeded or
                // Failed plus the state.
                Completed(succeeded ? RequestResult.Succeeded : RequestResult.Failed, state);
            }
        }
    }
}
