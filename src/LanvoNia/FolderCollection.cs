/*
 * Flattens a folder tree into a dictionary keyed by id, the root included, while keeping Root for
 * walking the tree. New folders and goals are attached by a depth-first search for their parent
 * id, and new folders are then indexed. GetCategory climbs parent links to the top-level folder
 * directly under Folder.RootFolderId. Folder names are looked up by a pre-order search of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvoNia
{   
    public class FolderCollection : Dictionary<Guid, Folder>
    {   
        /// <summary>
        /// Add throws if the tree holds a duplicate folder id.
        /// </summary>
        public FolderCollection(Folder folder, Boolean isOriginal)
        {
            this.Root = folder;
            this.IsOriginal = isOriginal;
            
            Populate(folder);
        }

        #region Methods

        private void Populate(Folder folder)
        {
            this.Add(folder.Id, folder);
            foreach (var child in folder.Children)
                Populate(child);
        }

        public void Sync(Goal goal)
        {
            Sync(Root, goal);
        }

        /// <summary>
        /// Attaches the goal to the first matching folder found depth-first, replacing Goals with a
        /// new array. Returns false, leaving the goal unattached, when no folder matches.
        /// </summary>
        public Boolean Sync(Folder branch, Goal goal)
        {
            if (branch.Id == goal.FolderId)
            {
                branch.Goals = branch.Goals.Concat(new Goal[] { goal }).ToArray();
                return true;
            }

            foreach (var child in branch.Children)
            {
                if (Sync(child, goal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The folder is indexed even if no parent was found; Add throws if its id already exists.
        /// </summary>
        public void Sync(Folder folder)
        {
            Sync(Root, folder);
            this.Add(folder.Id, folder);
        }

        private Boolean Sync(Folder branch, Folder folder)
        {
            if (branch.Id == folder.ParentId)
            {
                branch.Children = branch.Children.Concat(new Folder[] { folder }).ToArray();
                return true;
            }

            foreach (var child in branch.Children)
                if (Sync(child, folder))
                    return true;

            return false;
        }
        
        /// <summary>
        /// For C under B under A under the root, this returns A's id. It throws if the id or any
        /// ancestor is not indexed.
        /// </summary>
        public Guid GetCategory(Guid folderId)
        {
            var folder = this[folderId];
            if (folder.ParentId == Folder.RootFolderId)
                return folder.Id;
            else
                return GetCategory(folder.ParentId);
        }

        public Folder GetCategoryFolder(Guid folderId)
        {
            return this[GetCategory(folderId)];
        }

        public Folder GetFolder(String name)
        {
            return GetFolder(this.Root, name);
        }

        private Folder GetFolder(Folder folder, String name)
        {
            // String.Equals compares ordinally and case-sensitively; the first match in pre-order
            // wins.
            if (String.Equals(folder.Name, name))
                return folder;

            foreach (var childFolder in folder.Children)
            {
                var childResult = GetFolder(childFolder, name);
                if (childResult != null)
                    return childResult;
            }

            return null;
        }

        #endregion

        #region Properties

        public Folder Root { get; private set; }

        public Boolean IsOriginal { get; private set; }
        
        #endregion
    }
}
