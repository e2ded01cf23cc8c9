/*
 * Indexes tasks by id while keeping the list it was given; that list is referenced, not copied.
 * Sync updates both structures the same way, so they hold the same set of tasks.
 */
using System;
using System.Collections.Generic;

namespace LanvoNia
{
    public class TaskCollection : Dictionary<Guid, Task>
    {
        #region Constructors

        public TaskCollection(List<Task> tasks)
        {
            this.Tasks = tasks;
            
            foreach (var task in tasks)
                this.Add(task.Id, task);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sync finds the list position by a linear search. A deleted task is removed from both
        /// structures, a known task is replaced in both, and an unknown task is added to both.
        /// </summary>
        public void Sync(Task task)
        {
            for (var i = 0; i < Tasks.Count; i++)
            {
                if (Tasks[i].Id == task.Id)
                {
                    if (task.IsDeleted)
                    {
                        this.Remove(task.Id);
                        this.Tasks.RemoveAt(i);
                    }
                    else
                    {
                        Tasks[i] = task;
                        this[task.Id] = task;
                    }
                    return;
                }
            }

            this.Add(task.Id, task);
            this.Tasks.Add(task);
        }

        #endregion

        #region Properties

        public List<Task> Tasks { get; private set; }

        #endregion
    }
}
