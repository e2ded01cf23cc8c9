using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// The answer of SyncFolders: the whole tree on a full sync, otherwise the folders and goals
    /// changed since the given time, flat.
    /// </summary>
    [DataContract]
    public class SyncFoldersResult
    {
        private FolderCollection _folders;

        [DataMember]
        public bool IsFullSync { get; set; }

        /// <summary>
        /// The service's time of this answer; the next delta sync asks from it.
        /// </summary>
        [DataMember]
        public long SyncTime { get; set; }

        /// <summary>
        /// The whole tree, on a full sync.
        /// </summary>
        [DataMember]
        public Folder Root { get; set; }

        /// <summary>
        /// The changed folders with no children, on a delta sync.
        /// </summary>
        [DataMember]
        public List<Folder> ChangedFolders { get; set; }

        [DataMember]
        public Dictionary<Guid, Goal> Goals { get; set; }

        /// <summary>
        /// Root's tree on a full sync; the changed folders by id on a delta sync.
        /// </summary>
        public FolderCollection Folders
        {
            get
            {
                if (_folders == null && Root != null)
                {
                    _folders = new FolderCollection(Root, false);
                }
                else if (_folders == null && ChangedFolders != null)
                {
                    _folders = new FolderCollection(new Folder(true), false);
                    _folders.Clear();
                    foreach (Folder folder in ChangedFolders)
                        _folders.Add(folder.Id, folder);
                }
                return _folders;
            }
        }
    }
}
