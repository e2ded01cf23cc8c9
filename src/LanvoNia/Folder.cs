using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// A node of the folder tree: the root, the five category folders below it, and the user's
    /// folders below those. Each folder carries its goals.
    /// </summary>
    [DataContract]
    public class Folder
    {
        #region Fixed ids

        public static readonly Guid RootFolderId = new Guid("00000000-0000-0000-0000-000000000100");
        public static readonly Guid WorkFolderId = new Guid("00000000-0000-0000-0000-000000000101");
        public static readonly Guid FamilyFolderId = new Guid("00000000-0000-0000-0000-000000000102");
        public static readonly Guid FriendsFolderId = new Guid("00000000-0000-0000-0000-000000000103");
        public static readonly Guid HealthFolderId = new Guid("00000000-0000-0000-0000-000000000104");
        public static readonly Guid SpiritFolderId = new Guid("00000000-0000-0000-0000-000000000105");

        /// <summary>
        /// The five category folders, in display order (which is also their id order).
        /// </summary>
        public static readonly Guid[] SystemFolderId = new Guid[] { WorkFolderId, FamilyFolderId, FriendsFolderId, HealthFolderId, SpiritFolderId };

        #endregion

        #region Constructors

        /// <summary>
        /// The empty root folder, as a fresh install has it before the first sync.
        /// </summary>
        public Folder(bool createDefaultRoot)
            : this(createDefaultRoot ? RootFolderId : Guid.Empty, Guid.Empty, string.Empty, false, null, null)
        {
        }

        /// <summary>
        /// Builds a folder from the editor's values; dates as shown. An empty id means a new
        /// folder, which gets a new id.
        /// </summary>
        public Folder(Guid id, Guid parentId, string name, bool hasSameDateAsParent, string startDate, string endDate)
        {
            Id = id == Guid.Empty ? Guid.NewGuid() : id;
            ParentId = parentId;
            Name = name;
            HasSameDateAsParent = hasSameDateAsParent;
            StartDate = Task.ToDate(startDate, DateTimeEx.MinValue);
            EndDate = Task.ToDate(endDate, DateTimeEx.MaxValue);
            Children = new Folder[0];
            Goals = new Goal[0];
            IsLocal = DateTimeEx.MinValue;
        }

        #endregion

        #region Properties

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid ParentId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool HasSameDateAsParent { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public Folder[] Children { get; set; }

        [DataMember]
        public Goal[] Goals { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Set by the service on a changed folder, whose fields then win when merged.
        /// </summary>
        [DataMember]
        public bool IsModified { get; set; }

        /// <summary>
        /// When the folder was changed here and not yet confirmed; default(DateTime) once it is.
        /// </summary>
        [DataMember]
        public DateTime IsLocal { get; set; }

        #endregion

        #region Methods

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Children = Children ?? new Folder[0];
            Goals = Goals ?? new Goal[0];
        }

        public void SetIsLocal(bool isLocal)
        {
            IsLocal = isLocal ? DateTime.UtcNow : DateTimeEx.MinValue;
        }

        public Folder Clone()
        {
            return (Folder)MemberwiseClone();
        }

        public bool Contains(Folder folder)
        {
            return Children.Any(item => item.Id == folder.Id);
        }

        public bool Contains(Goal goal)
        {
            return Goals.Any(item => item.Id == goal.Id);
        }

        /// <summary>
        /// This folder or the one below it with the id; null when there is none.
        /// </summary>
        public Folder Find(Guid id)
        {
            if (Id == id)
                return this;
            foreach (Folder child in Children)
            {
                Folder found = child.Find(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public Goal FindGoal(Guid id)
        {
            return Goals.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Takes the subfolders and goals from the other copy when this one, as sync sends it
        /// flat, has none. Returns this folder.
        /// </summary>
        public Folder MergeFrom(Folder other)
        {
            if (other != null)
            {
                if (Children == null || Children.Length == 0)
                    Children = other.Children;
                if (Goals == null || Goals.Length == 0)
                    Goals = other.Goals;
            }
            Children = Children ?? new Folder[0];
            Goals = Goals ?? new Goal[0];
            return this;
        }

        public override bool Equals(object obj)
        {
            Folder other = obj as Folder;
            return other != null && Id == other.Id && ParentId == other.ParentId && Name == other.Name &&
                HasSameDateAsParent == other.HasSameDateAsParent && StartDate == other.StartDate &&
                EndDate == other.EndDate && IsDeleted == other.IsDeleted;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }
}
