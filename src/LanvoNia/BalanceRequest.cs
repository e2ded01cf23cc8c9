/*
 * Stores a balance change in the shared AppData. Then it either sends the change to the time
 * recorder service and reports that result, or reports success at once when async is false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    public class BalanceRequest : Request
    {
        public BalanceRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        public void Update(Balance balance, bool async = true)
        {
            // The local change runs before either branch and its result is not checked, so the
            // completion report never depends on it.
            AppData.ModifyBalance(balance, false);
            if (async)
            {
                UpdateAsync(balance);
            }
            else
            {
                OnCompleted(true, null);
            }
        }

        private void UpdateAsync(Balance balance)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateBalanceCompleted += OnCompleted;
            proxy.UpdateBalanceAsync(Ticket, balance);
        }
    }
}
