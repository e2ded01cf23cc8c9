using System;
using System.IO.IsolatedStorage;
using LanvoNia;
using MelneRia.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelneRia.Tests
{
    /// <summary>
    /// Test data: an empty isolated store, and the folder tree a new user has.
    /// </summary>
    public static class TestStore
    {
        public static void Clear()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames("*"))
                    store.DeleteFile(file);
            }
        }

        public static Folder NewRoot()
        {
            Folder root = new Folder(true);
            string[] names = { "work", "family", "friends", "health", "spirit" };
            root.Children = new Folder[5];
            for (int i = 0; i < 5; i++)
                root.Children[i] = new Folder(Folder.SystemFolderId[i], Folder.RootFolderId, names[i], false, null, null);
            return root;
        }

        /// <summary>
        /// A phone on which a new user has signed up and sees the MainPage.
        /// </summary>
        public static PhoneHost SignedUp(out string userName)
        {
            userName = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            string screen;
            PhoneHost phone = PhoneHost.Start(out screen);
            screen = phone.Do("tap SignUpButton", "type UserNameTextBox " + userName, "type EmailTextBox " + userName + "@example.com",
                "type PasswordTextBox1 secret1", "type PasswordTextBox2 secret1", "tap SignUpButton");
            Assert.StartsWith("== /MainPage.xaml ==", Last(screen));
            return phone;
        }

        /// <summary>
        /// The last screen of what a phone showed.
        /// </summary>
        public static string Last(string shown)
        {
            return shown.Substring(shown.LastIndexOf("== /", StringComparison.Ordinal));
        }

        /// <summary>
        /// Starts a call to the service and waits for the value its callback hands over.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> start)
        {
            var answer = new System.Threading.Tasks.TaskCompletionSource<T>();
            start(value => answer.TrySetResult(value));
            Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(10)), "no answer");
            return answer.Task.Result;
        }

        /// <summary>
        /// The ticket of a user made by SignedUp, as another client of the user gets it.
        /// </summary>
        public static string Login(string userName)
        {
            return Wait<string>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.LoginCompleted += (ticket, e) => set(ticket);
                service.LoginAsync(userName, "secret1");
            });
        }

        public static Task NewTask(string subject, Guid folderId, Guid id = default(Guid))
        {
            return new Task(id, folderId, subject, "2026-03-16", "2026-03-18", 1, 0, 0, 0,
                new DateTime(2026, 3, 20), DateTimeEx.MinValue, "", "", "", "", "");
        }
    }
}
