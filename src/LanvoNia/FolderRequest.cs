/*
 * Handles folder creates, updates and deletes by storing each change in AppData first and only
 * then, when async is true, sending it to the time recorder service. A failed local store ends the
 * request with false and makes no service call. With async false, a successful store completes
 * with true at once. The public *Async methods skip AppData and only call the service; all three
 * wire the proxy's UpdateFolderCompleted event to OnCompleted.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoNia
{
    public class FolderRequest : Request
    {
        public FolderRequest(CompletedHandler handler, string ticket, AppData appData)
            : base(handler, ticket, appData)
        {
        }

        public void Create(Folder folder, bool async = true)
        {
            if (ModifyFolder(folder, true))
            {
                if (async)
                {
                    CreateAsync(folder);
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

        public void CreateAsync(Folder folder)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateFolderCompleted += OnCompleted;
            proxy.CreateFolderAsync(Ticket, folder);
        }

        public void Update(Folder folder, bool async = true)
        {
            // Copies the goals of the stored folder onto the incoming one, so an update built
            // without its goals keeps the goals AppData already holds.
            folder.Goals = AppData.FolderCollection[folder.Id].Goals;
            if (ModifyFolder(folder, false))
            {
                if (async)
                {
                    UpdateAsync(folder);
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

        public void UpdateAsync(Folder folder)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateFolderCompleted += OnCompleted;
            proxy.UpdateFolderAsync(Ticket, folder);
        }

        public void Delete(Guid id, bool async = true)
        {
            Folder folder = AppData.FolderCollection[id];
            // Deletion only sets IsDeleted and stores the folder as an ordinary modification that
            // is not new.
            folder.IsDeleted = true;
            if (ModifyFolder(folder, false))
            {
                if (async)
                {
                    DeleteAsync(folder);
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

        public void DeleteAsync(Folder folder)
        {
            TimeRecorderService proxy = new TimeRecorderService();
            proxy.UpdateFolderCompleted += OnCompleted;
            // Here the service takes the id before the ticket, unlike the create and update calls.
            proxy.DeleteFolderAsync(folder.Id, Ticket);
        }

        private bool ModifyFolder(Folder folder, bool isNew)
        {
            return AppData.ModifyFolder(folder, isNew);
        }
    }
}
