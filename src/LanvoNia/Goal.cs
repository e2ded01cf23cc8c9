using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// A goal of a folder. Its parent goal sits in the parent folder, and its child goals, listed
    /// by id, in the child folders.
    /// </summary>
    [DataContract]
    public class Goal
    {
        /// <summary>
        /// The parent id of a goal that has no parent goal.
        /// </summary>
        public static readonly Guid RootGoalId = Guid.Empty;

        /// <summary>
        /// An empty id means a new goal, which gets a new id.
        /// </summary>
        public Goal(Guid id, Guid folderId, Guid parentId, string description)
        {
            Id = id == Guid.Empty ? Guid.NewGuid() : id;
            FolderId = folderId;
            ParentId = parentId;
            Description = description;
            ChildrenId = new Guid[0];
            IsLocal = DateTimeEx.MinValue;
        }

        #region Properties

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid FolderId { get; set; }

        [DataMember]
        public Guid ParentId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Guid[] ChildrenId { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public DateTime IsLocal { get; set; }

        #endregion

        #region Methods

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            ChildrenId = ChildrenId ?? new Guid[0];
        }

        public void SetIsLocal(bool isLocal)
        {
            IsLocal = isLocal ? DateTime.UtcNow : DateTimeEx.MinValue;
        }

        public Goal Clone()
        {
            return (Goal)MemberwiseClone();
        }

        public bool Contains(Goal goal)
        {
            return ChildrenId.Contains(goal.Id);
        }

        /// <summary>
        /// Takes the child goal ids from the other copy when this one, as sync sends it, has none.
        /// Returns this goal.
        /// </summary>
        public Goal CopyFrom(Goal other)
        {
            if ((ChildrenId == null || ChildrenId.Length == 0) && other != null)
                ChildrenId = other.ChildrenId;
            ChildrenId = ChildrenId ?? new Guid[0];
            return this;
        }

        public override bool Equals(object obj)
        {
            Goal other = obj as Goal;
            return other != null && Id == other.Id && FolderId == other.FolderId && ParentId == other.ParentId &&
                Description == other.Description && IsDeleted == other.IsDeleted;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }
}
