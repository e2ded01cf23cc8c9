/*
 * Keeps the local edits waiting to be sent, one list of ModificationInfo wrappers per object kind
 * plus a single balance edit. Lookups match on the wrapped Yours value's id, parent id, folder id
 * or date. Lookups return the first match or null, and child lookups return new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// The local edits not yet sent to the service, kept in Modified.txt.
    /// </summary>
    [DataContract]
    public class ModifiedObjects
    {
        public ModifiedObjects()
        {
            // Runs the same null-filling as deserialization, so the four lists exist whether the
            // object is built in code or read back.
            OnDeserialized(default(StreamingContext));
        }

        #region Properties

        [DataMember]
        public List<ModificationInfo<Folder>> Folders { get; private set; }

        [DataMember]
        public List<ModificationInfo<Goal>> Goals { get; private set; }

        [DataMember]
        public List<ModificationInfo<Task>> Tasks { get; private set; }

        [DataMember]
        public List<ModificationInfo<TodayTasks>> TodayTasks { get; private set; }

        /// <summary>
        /// Not filled in OnDeserialized, so this stays null while no balance edit is pending.
        /// </summary>
        [DataMember]
        public ModificationInfo<Balance> Balance { get; set; }

        #endregion

        #region Methods

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer runs no constructor, so members missing from the stored data
            // would otherwise stay null.
            Folders = Folders ?? new List<ModificationInfo<Folder>>();
            Goals = Goals ?? new List<ModificationInfo<Goal>>();
            Tasks = Tasks ?? new List<ModificationInfo<Task>>();
            TodayTasks = TodayTasks ?? new List<ModificationInfo<TodayTasks>>();
        }

        public ModificationInfo<Folder> GetFolder(Folder folder)
        {
            // When several entries share an id, the earliest one in the list is returned.
            return Folders.FirstOrDefault(item => item.Yours.Id == folder.Id);
        }

        public List<ModificationInfo<Folder>> GetChildFolders(Folder parent)
        {
            // ToList copies the matches, so callers can add or remove entries without changing
            // Folders.
            return Folders.Where(item => item.Yours.ParentId == parent.Id).ToList();
        }

        public ModificationInfo<Goal> GetGoal(Goal goal)
        {
            return GetGoal(goal.Id);
        }

        public ModificationInfo<Goal> GetGoal(Guid id)
        {
            return Goals.FirstOrDefault(item => item.Yours.Id == id);
        }

        public List<ModificationInfo<Goal>> GetChildGoals(Folder folder)
        {
            return Goals.Where(item => item.Yours.FolderId == folder.Id).ToList();
        }

        public List<ModificationInfo<Goal>> GetChildGoals(Goal parent)
        {
            return Goals.Where(item => item.Yours.ParentId == parent.Id).ToList();
        }

        public ModificationInfo<Task> GetTask(Task task)
        {
            return Tasks.FirstOrDefault(item => item.Yours.Id == task.Id);
        }

        public ModificationInfo<TodayTasks> GetTodayTasks(DateTime date)
        {
            // DateTime equality compares ticks and ignores Kind, so the date must match to the
            // tick.
            return TodayTasks.FirstOrDefault(item => item.Yours.Date == date);
        }

        #endregion
    }
}
