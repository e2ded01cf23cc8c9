/*
 * Builds a copy of a folder tree with pending folder and goal edits applied, recursing through
 * Clone, CloneFolders and CloneGoals. A folder or goal whose pending copy is deleted or points to
 * another parent clones to null and is left out. Items whose pending copy now belongs under the
 * current node are appended after the existing ones.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace LanvoNia
{
	internal static class FolderUtil
	{
		public static Folder Clone(Folder root, Guid parentId, ModifiedObjects modified)
		{
			return Clone(root, root, parentId, modified);
		}

		/// <summary>
		/// The result is a clone of the pending copy when one applies, but its Children and Goals
		/// are rebuilt from the stored folder's own lists.
		/// </summary>
		public static Folder Clone(Folder folder, Folder root, Guid parentId, ModifiedObjects modified)
		{
			Folder clone = folder;
			if(modified != null)
			{
				ModificationInfo<Folder> info = modified.GetFolder(folder);
				if(info != null && info.Yours != null)
					clone = info.Yours.IsDeleted || info.Yours.ParentId != parentId ? null : info.Yours;
			}

			if(clone != null)
			{
				clone = clone.Clone();
				clone.Children = CloneFolders(folder, root, modified);
				clone.Goals = CloneGoals(folder, modified);
			}
			return clone;
		}

		private static Folder[] CloneFolders(Folder folder, Folder root, ModifiedObjects modified)
		{
			List<ModificationInfo<Folder>> list = modified.GetChildFolders(folder);

			var newFolders = list
				.Where(item => !folder.Contains(item.Yours) && !item.Yours.IsDeleted)
				.ToArray();
			int deletedCount = list.Count(item => folder.Contains(item.Yours) && item.Yours.IsDeleted);

			// new folders actually count is newFolders.Count - deletedCount
			Folder[] folders = new Folder[folder.Children.Length + newFolders.Length - deletedCount];
			// The array is sized as children plus new minus deleted, and offset counts children
			// that cloned to null. With three children, one deleted and one new, there are three
			// slots and the new one goes at index 3 - 1 + 0 = 2.
			int offset = 0;
			for(int i = 0; i < folder.Children.Length; i++)
			{
				Folder child = Clone(folder.Children[i], root, folder.Id, modified);
				if(child == null)
					offset++;
				else
					folders[i - offset] = child;
			}
			// resize array because deletedCount may be underestimated
			if(offset > deletedCount)
				Array.Resize(ref folders, folder.Children.Length + newFolders.Length - offset);

			// Children that moved away also clone to null, which is why the array is shrunk when
			// offset exceeds deletedCount. A new child is taken from the stored tree if found
			// anywhere under root, keeping its subtree; otherwise its pending copy is used.
			for(int i = 0; i < newFolders.Length; i++)
			{
				Folder child = root.Find(newFolders[i].Yours.Id);
				folders[folder.Children.Length - offset + i] = Clone(child ?? newFolders[i].Yours, root, folder.Id, modified);
			}

			return folders;
		}

		private static Goal[] CloneGoals(Folder folder, ModifiedObjects modified)
		{
			List<ModificationInfo<Goal>> list = modified.GetChildGoals(folder);

			var newGoals = list
				.Where(item => !folder.Contains(item.Yours) && !item.Yours.IsDeleted)
				.ToArray();
			int deletedCount = list.Count(item => folder.Contains(item.Yours) && item.Yours.IsDeleted);

			List<Goal> goals = new List<Goal>(folder.Goals.Length + newGoals.Length - deletedCount);
			foreach(Goal goal in folder.Goals)
			{
				var info = modified.GetGoal(goal);
				if(info != null)
				{
					// A goal whose pending copy names another folder is skipped here.
					if(info.Yours.FolderId != folder.Id)
						continue;
				}
				Goal clone = Clone(goal, modified);
				if(clone != null)
					goals.Add(clone);
			}
			foreach(ModificationInfo<Goal> item in newGoals)
				goals.Add(Clone(item.Yours, modified));
			return goals.ToArray();
		}

		private static Goal Clone(Goal goal, ModifiedObjects modified)
		{
			Goal clone = goal;
			if(modified != null)
			{
				ModificationInfo<Goal> info = modified.GetGoal(goal);
				if(info != null && info.Yours != null)
					clone = info.Yours.IsDeleted ? null : info.Yours;
			}

			if(clone != null)
			{
				clone = clone.Clone();
				// Unlike folders, child ids are rebuilt from the clone, so a pending copy's own
				// ChildrenId is the starting point.
				clone.ChildrenId = CloneGoals(clone, modified);
			}
			return clone;
		}

		private static Guid[] CloneGoals(Goal goal, ModifiedObjects modified)
		{
			List<ModificationInfo<Goal>> list = modified.GetChildGoals(goal);

			var newGoals = list
				.Where(item => !goal.Contains(item.Yours) && !item.Yours.IsDeleted)
				.Select(item => item.Yours.Id)
				.ToArray();
			List<Guid> deleted = list
				.Where(item => goal.Contains(item.Yours) && item.Yours.IsDeleted)
				.Select(item => item.Yours.Id).ToList();

			var goals = new List<Guid>(goal.ChildrenId.Length + newGoals.Length - deleted.Count);
			foreach(Guid id in goal.ChildrenId)
			{
				if(deleted.Contains(id))
					continue;
				var info = modified.GetGoal(id);
				if(info != null)
				{
					// A child whose pending copy names a different parent goal is dropped from
					// this goal's list.
					if(info.Yours.ParentId != goal.Id)
						continue;
				}
				goals.Add(id);
			}
			foreach(Guid id in newGoals)
				goals.Add(id);

			return goals.ToArray();
		}
	}
}
