/*
 * Groups tasks by category, the top-level folder that FolderCollection.GetCategory returns for a
 * task's folder. Lists are created only for the ids in Folder.SystemFolderId, so a task whose
 * category is not among them makes the indexer throw.
 */
using System;
using System.Collections.Generic;

namespace LanvoNia
{
    public class TaskCategoryCollection : Dictionary<Guid, List<Task>>
    {
        #region Constructors

        public TaskCategoryCollection(List<Task> tasks, FolderCollection folders)
        {
            foreach (var cat in Folder.SystemFolderId)
                this.Add(cat, new List<Task>());

            foreach (var task in tasks)
            {
                this[folders.GetCategory(task.FolderId)].Add(task);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// An edit within the same folder replaces the entry in its position and returns. A deleted
        /// task, or one moved to another folder, is removed from its old list, and a task that is
        /// not deleted is appended to its category's list. A move between two folders under the
        /// same category therefore ends up at the end of the list.
        /// </summary>
        public void Sync(Task task, Task prevTask, FolderCollection folders)
        {
            if (prevTask != null)
            {
                var tasks = this[folders.GetCategory(prevTask.FolderId)];
                for (var i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].Id == task.Id)
                    {
                        if (task.IsDeleted || task.FolderId != prevTask.FolderId)
                        {
                            tasks.RemoveAt(i);
                            break;
                        }
                        else
                        {
                            tasks[i] = task;
                            return;
                        }
                    }
                }
            }
            if (!task.IsDeleted)
            {
                this[folders.GetCategory(task.FolderId)].Add(task);
            }
        }

        #endregion
    }
}
