/*
 * Holds the last synced folder tree, tasks, per-date today-task lists and balance, plus Modified,
 * the pending local edits kept as ModificationInfo entries. Modify overloads record edits, Sync
 * methods apply incoming objects, and Get methods return the stored data with pending edits laid
 * over it. When a Sync call meets a conflicting pending edit, the incoming copy is parked in that
 * entry's Theirs and the stored data stays as it is; otherwise the entry is dropped and the object
 * is applied. GetModifiedObjects lists the entries that have no Theirs.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace LanvoNia
{
	internal class AppInternalData
	{
		public Folder Folders { get; set; }
		public List<Task> Tasks { get; set; }
		public List<TodayTasks> TodayTasks { get; set; }
		public Balance Balance { get; set; }
		public ModifiedObjects Modified { get; set; }

		public AppInternalData()
		{
			Tasks = new List<Task>();
			Balance = new Balance();
		}

		public void SetRoot(Folder root)
		{
			Folders = root;
		}

		/// <summary>
		/// The incoming folder must arrive without children. Returns false only when its parent is
		/// not in the tree, including when Folders is null. A conflict returns true and leaves the
		/// tree alone. Otherwise the folder leaves its old parent, and is then removed if deleted,
		/// or merged into or appended to its new parent.
		/// </summary>
		public bool SyncFolder(Folder folder)
		{
			if(folder == null)
				throw new ArgumentNullException("folder");
			if(folder.Children != null && folder.Children.Length > 0)
				throw new ArgumentException("folder.Children must be null or empty");

			ModificationInfo<Folder> info = Modified == null ? null : Modified.GetFolder(folder);
			if(info != null)
			{
				if(!folder.Equals(info.Yours) && !folder.IsDeleted)
				{
					// If the incoming folder IsModified or nothing is parked yet, the incoming
					// folder is merged from the stored Theirs. Otherwise the stored Theirs is
					// merged from the incoming folder.
					info.Theirs = folder.IsModified || info.Theirs == null
						? folder.MergeFrom(info.Theirs)
						: info.Theirs.MergeFrom(folder);
					return true;
				}
				// A deleted incoming folder, or one equal to the pending edit, ends that edit. It
				// is then applied to the tree below.
				Modified.Folders.Remove(info);
			}

			Folder local = Folders == null ? null : Folders.Find(folder.Id);
			Folder parent = Folders == null ? null : Folders.Find(folder.ParentId);
			// False means the parent is not in the local tree yet, so the caller can retry once
			// the parent has been synced; the folder stays under its old parent until then.
			if(parent == null)
				return false;

			// change of parent, remove from old parent
			if(local != null && local.ParentId != folder.ParentId)
			{
				// On a move the folder is filtered out of its old parent's Children. Goals of the
				// old parent also drop any child id that belongs to the moved folder's goals,
				// since SyncGoal links a folder's goals to parent goals in the parent folder.
				Folder oldParent = Folders.Find(local.ParentId);
				oldParent.Children = oldParent.Children.Where(item => item.Id != folder.Id).ToArray();
				// remove deleted child goals
				if(local.Goals.Length > 0)
				{
					var dict = local.Goals.ToDictionary(item => item.Id);
					foreach(Goal goal in oldParent.Goals)
						goal.ChildrenId = goal.ChildrenId.Where(item => !dict.ContainsKey(item)).ToArray();
				}
			}

			// find folder and replace or add
			if(folder.IsDeleted)
				parent.Children = parent.Children.Where(item => item.Id != folder.Id).ToArray();
			else
			{
				// Replaces the child with the same Id in place. The merge direction follows
				// IsModified, and a null folder afterwards marks that a match was found.
				for(int i = 0; i < parent.Children.Length; i++)
				{
					Folder child = parent.Children[i];
					if(folder.Id == child.Id)
					{
						parent.Children[i] = folder.IsModified
							? folder.MergeFrom(parent.Children[i])
							: parent.Children[i].MergeFrom(folder);
						folder = null;
						break;
					}
				}
				// No child matched, so the folder is appended after merging from its previous
				// local copy, which is non-null when it came from another parent.
				if(folder != null)
					parent.Children = parent.Children.Concat(new[] { folder.MergeFrom(local) }).ToArray();
			}

			return true;
		}

		/// <summary>
		/// The incoming goal must have no ChildrenId. A non-root goal's parent goal is looked up in
		/// the parent folder of its own folder. Returns false only when that parent goal is
		/// missing; an unknown FolderId changes nothing and returns true.
		/// </summary>
		public bool SyncGoal(Goal goal)
		{
			if(goal == null)
				throw new ArgumentNullException("goal");
			if(goal.ChildrenId != null && goal.ChildrenId.Length > 0)
				throw new ArgumentException("goal.ChildrenId must be null or empty");

			ModificationInfo<Goal> info = Modified == null ? null : Modified.GetGoal(goal);
			if(info != null)
			{
				if(!goal.Equals(info.Yours) && !goal.IsDeleted)
				{
					info.Theirs = goal;
					return true;
				}
				Modified.Goals.Remove(info);
			}

			// find folder or return if not found
			Folder folder = Folders == null ? null : Folders.Find(goal.FolderId);
			if(folder != null)
			{
				Goal local = folder.FindGoal(goal.Id);
				// handle change of parent or delete
				if(goal.ParentId != Goal.RootGoalId)
				{
					Folder parentFolder = Folders.Find(folder.ParentId);
					if(local != null && local.ParentId != goal.ParentId)
					{
						Goal oldParent = parentFolder.FindGoal(local.ParentId);
						if(oldParent != null)
							oldParent.ChildrenId = oldParent.ChildrenId.Where(item => item != goal.Id).ToArray();
					}

					// find goal parent or return (if not found)
					Goal goalParent = parentFolder.FindGoal(goal.ParentId);
					if(goalParent == null)
						return false;

					if(goal.IsDeleted)
						goalParent.ChildrenId = goalParent.ChildrenId.Where(item => item != goal.Id).ToArray();
					else if(!goalParent.ChildrenId.Contains(goal.Id))
						goalParent.ChildrenId = goalParent.ChildrenId.Concat(new[] { goal.Id }).ToArray();
				}

				// replace or add in folder
				if(goal.IsDeleted)
					folder.Goals = folder.Goals.Where(item => item.Id != goal.Id).ToArray();
				else
				{
					for(int i = 0; i < folder.Goals.Length; i++)
					{
						Goal g = folder.Goals[i];
						if(goal.Id == g.Id)
						{
							folder.Goals[i] = goal.CopyFrom(folder.Goals[i]);
							goal = null;
							break;
						}
					}
					if(goal != null)
						folder.Goals = folder.Goals.Concat(new[] { goal.CopyFrom(local) }).ToArray();
				}
			}

			return true;
		}

		/// <summary>
		/// TodayTasks and Balance become null rather than empty. SyncTodayTasks then creates a new
		/// list, and GetBalance returns null until a balance is synced.
		/// </summary>
		public void ClearTasks()
		{
			Tasks = new List<Task>();
			TodayTasks = null;
			Balance = null;
		}

		public void SyncTask(Task task)
		{
			ModificationInfo<Task> info = Modified == null ? null : Modified.GetTask(task);
			if(info != null)
			{
				if(!task.Equals(info.Yours) && !task.IsDeleted)
				{
					// The parked copy is the incoming task after MergeTimeLogFrom with the
					// previously parked Theirs, which may be null.
					info.Theirs = task.MergeTimeLogFrom(info.Theirs);
					return;
				}

				task.MergeTimeLogFrom(info.Yours);
				Modified.Tasks.Remove(info);
			}

			if(Tasks != null)
			{
				for(int i = 0; i < Tasks.Count; i++)
				{
					if(Tasks[i].Id == task.Id)
					{
						if(task.IsDeleted)
						{
							Tasks.RemoveAt(i);
							return;
						}
						Tasks[i] = task.MergeTimeLogFrom(Tasks[i]);
						return;
					}
				}
			}
			else
				Tasks = new List<Task>();

			// Reached when Tasks was null or held no task with this Id.
			if(!task.IsDeleted)
				Tasks.Add(task);
		}

		public void SyncTodayTasks(TodayTasks todayTasks)
		{
			ModificationInfo<TodayTasks> info = Modified == null ? null : Modified.GetTodayTasks(todayTasks.Date);
			if(info != null)
			{
				if(!todayTasks.Equals(info.Yours) && !todayTasks.IsDeleted)
				{
					info.Theirs = todayTasks;
					return;
				}
				Modified.TodayTasks.Remove(info);
			}

			if(TodayTasks != null)
			{
				for(int i = 0; i < TodayTasks.Count; i++)
				{
					if(TodayTasks[i].Date == todayTasks.Date)
					{
						if(todayTasks.IsDeleted)
						{
							TodayTasks.RemoveAt(i);
							return;
						}
						TodayTasks[i] = todayTasks;
						return;
					}
				}
			}
			else
				TodayTasks = new List<TodayTasks>();

			if(!todayTasks.IsDeleted)
				TodayTasks.Add(todayTasks);
		}

		/// <summary>
		/// Balance has no delete flag, so any difference from the pending edit parks the incoming
		/// value. Balance is replaced only when there is no pending edit or the pending edit
		/// matched.
		/// </summary>
		public void SyncBalance(Balance balance)
		{
			ModificationInfo<Balance> info = Modified == null ? null : Modified.Balance;
			if(info != null)
			{
				if(!balance.Equals(info.Yours))
				{
					info.Theirs = balance;
					return;
				}
				Modified.Balance = null;
			}
			Balance = balance;
		}

		/// <summary>
		/// Only one balance edit is kept, so isNew matters only on the first call.
		/// </summary>
		public void Modify(Balance balance, bool isNew)
		{
			ModificationInfo<Balance> info = Modified == null ? null : Modified.Balance;
			if(info == null)
			{
				if(Modified == null)
					Modified = new ModifiedObjects();
				Modified.Balance = new ModificationInfo<Balance>(balance, isNew);
				return;
			}

			info.SetYours(balance);
		}

		/// <summary>
		/// Keyed by Date. Deleting with nothing parked removes the whole entry and returns the
		/// result of Remove. Any other existing entry just has Yours overwritten.
		/// </summary>
		public bool Modify(TodayTasks todayTasks, bool isNew)
		{
			ModificationInfo<TodayTasks> info = Modified == null ? null : Modified.GetTodayTasks(todayTasks.Date);
			if(info == null)
			{
				if(Modified == null)
					Modified = new ModifiedObjects();
				Modified.TodayTasks.Add(new ModificationInfo<TodayTasks>(todayTasks, isNew));
			}
			else
			{
				if(todayTasks.IsDeleted && info.Theirs == null)
					return Modified.TodayTasks.Remove(info);
				info.SetYours(todayTasks);
			}
			return true;
		}

		public bool Modify(Task task, bool isNew)
		{
			task.SetIsLocal(true);
			ModificationInfo<Task> info = Modified == null ? null : Modified.GetTask(task);
			if(info == null)
			{
				if(Modified == null)
					Modified = new ModifiedObjects();
				Modified.Tasks.Add(new ModificationInfo<Task>(task, isNew));
			}
			else
			{
				if(task.IsDeleted && info.Theirs == null)
					return Modified.Tasks.Remove(info);
				info.SetYours(task);
			}
			return true;
		}

		public bool Modify(Folder folder, bool isNew)
		{
			folder.SetIsLocal(true);
			ModificationInfo<Folder> info = Modified == null ? null : Modified.GetFolder(folder);
			if(info == null)
			{
				if(Modified == null)
					Modified = new ModifiedObjects();
				Modified.Folders.Add(new ModificationInfo<Folder>(folder, isNew));
			}
			else
			{
				if(folder.IsDeleted && info.Theirs == null)
					return Modified.Folders.Remove(info);
				info.SetYours(folder);
			}
			return true;
		}

		public bool Modify(Goal goal, bool isNew)
		{
			goal.SetIsLocal(true);
			ModificationInfo<Goal> info = Modified == null ? null : Modified.GetGoal(goal);
			if(info == null)
			{
				if(Modified == null)
					Modified = new ModifiedObjects();
				Modified.Goals.Add(new ModificationInfo<Goal>(goal, isNew));
			}
			else
			{
				if(goal.IsDeleted && info.Theirs == null)
					return Modified.Goals.Remove(info);
				info.SetYours(goal);
			}
			return true;
		}

		/// <summary>
		/// Without pending folder or goal edits, the stored Folders object itself is returned, not
		/// a copy. Otherwise a clone from Folder.RootFolderId is returned with the edits applied.
		/// </summary>
		public Folder GetFolder()
		{
			if(Modified != null && (
				(Modified.Folders != null && Modified.Folders.Count > 0) ||
				(Modified.Goals != null && Modified.Goals.Count > 0)
			))
				return FolderUtil.Clone(Folders, Folder.RootFolderId, Modified);
			return Folders;
		}

		public List<Task> GetTasks()
		{
			List<Task> tasks = new List<Task>();
			foreach(Task task in GetTasksEnumerable())
				tasks.Add(task);
			return tasks;
		}

		/// <summary>
		/// Completed tasks stay in the result when DateTimeEx.Equals matches their CompletedDate
		/// with today.
		/// </summary>
		public Task[] GetIncompleteTasks(DateTime today)
		{
			List<Task> tasks = new List<Task>();
			foreach(Task task in GetTasksEnumerable())
			{
				// skip completed tasks but with TodayTasks
				if(!task.IsCompleted || DateTimeEx.Equals(task.CompletedDate, today))
					tasks.Add(task);
			}
			return tasks.ToArray();
		}

		/// <summary>
		/// Lazily yields each stored task, or its pending Yours in its place, and skips those whose
		/// pending copy is deleted. It then yields pending tasks whose Id was never seen. dict
		/// records the emitted ids, so a duplicate Id in Tasks makes Add throw.
		/// </summary>
		private IEnumerable<Task> GetTasksEnumerable()
		{
			var dict = new Dictionary<Guid, bool>();
			foreach(Task task in Tasks)
			{
				ModificationInfo<Task> info = Modified == null ? null : Modified.GetTask(task);
				if(info == null)
				{
					dict.Add(task.Id, true);
					yield return task;
				}
				else if(!info.Yours.IsDeleted)
				{
					dict.Add(info.Yours.Id, true);
					yield return info.Yours;
				}
			}

			if(Modified != null && Modified.Tasks != null)
			{
				foreach(ModificationInfo<Task> item in Modified.Tasks.Where(item => !dict.ContainsKey(item.Yours.Id) && !item.Yours.IsDeleted))
					yield return item.Yours;
			}
		}

		/// <summary>
		/// A pending entry for the date is returned even when its Yours is marked deleted.
		/// Otherwise the first stored list with that exact Date is returned, or null.
		/// </summary>
		public TodayTasks GetTodayTasks(DateTime date)
		{
			if(Modified != null)
			{
				ModificationInfo<TodayTasks> info = Modified.GetTodayTasks(date);
				if(info != null)
					return info.Yours;
			}

			if(TodayTasks == null)
				return null;
			return TodayTasks.Where(item => item.Date == date).FirstOrDefault();
		}

		public Balance GetBalance()
		{
			if(Modified == null || Modified.Balance == null)
				return Balance;
			return Modified.Balance.Yours;
		}

		/// <summary>
		/// Returns the parked Theirs, so the result is null both when no entry exists and when the
		/// entry has no conflict.
		/// </summary>
		public Task GetModifiedTask(Task task)
		{
			if(Modified != null)
			{
				if(Modified.Tasks != null)
				{
					foreach(ModificationInfo<Task> item in Modified.Tasks)
					{
						if(item.Yours.Id == task.Id)
							return item.Theirs;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gathers folder, goal, task and today-task entries without Theirs; balance is not
		/// included. They are sorted by ascending Timestamp, and only the first count are kept.
		/// With count 2 and five entries, RemoveRange(2, 3) leaves the two oldest, and the default
		/// -1 keeps all.
		/// </summary>
		public List<ModificationInfo<object>> GetModifiedObjects(int count = -1)
		{
			List<ModificationInfo<object>> list = new List<ModificationInfo<object>>();
			if(Modified != null)
			{
				GetModifiedObjects(list, Modified.Folders);
				GetModifiedObjects(list, Modified.Goals);
				GetModifiedObjects(list, Modified.Tasks);
				GetModifiedObjects(list, Modified.TodayTasks);
				list.Sort((ModificationInfo<object> item1, ModificationInfo<object> item2) => item1.Timestamp.CompareTo(item2.Timestamp));
			}
			// the list must contain count elements or less
			if(count >= 0 && list.Count > count)
				list.RemoveRange(count, list.Count - count);

			return list;
		}

		/// <summary>
		/// Each entry is rewrapped as ModificationInfo&lt;object&gt; with its Timestamp, IsNew and
		/// Yours, so that entries of all four kinds can be sorted together.
		/// </summary>
		private void GetModifiedObjects<T>(List<ModificationInfo<object>> list, List<ModificationInfo<T>> infos)
		{
			if(infos != null)
			{
				foreach(ModificationInfo<T> info in infos)
					if(info.Theirs == null)
						list.Add(new ModificationInfo<object>(info.Timestamp, info.IsNew, info.Yours));
			}
		}
	}
}
