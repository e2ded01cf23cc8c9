using System;
using System.IO.IsolatedStorage;
using LanvoNia;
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

        public static Task NewTask(string subject, Guid folderId, Guid id = default(Guid))
        {
            return new Task(id, folderId, subject, "2026-03-16", "2026-03-18", 1, 0, 0, 0,
                new DateTime(2026, 3, 20), DateTimeEx.MinValue, "", "", "", "", "");
        }
    }
}
