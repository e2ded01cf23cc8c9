/*
 * Indexes every goal in a folder tree by id, recursing through child folders. Sync adds a new goal
 * and records its id in its parent goal's ChildrenId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvoNia
{
    public class GoalCollection : Dictionary<Guid, Goal>
    {
        #region Constructors

        public GoalCollection(Folder folder)
        {
            Populate(folder);
        }

        #endregion

        private void Populate(Folder folder)
        {
            foreach (var goal in folder.Goals)
                this.Add(goal.Id, goal);

            foreach (var child in folder.Children)
                Populate(child);
        }

        /// <summary>
        /// The parent goal, if the goal has one, must already be indexed, otherwise the lookup
        /// throws.
        /// </summary>
        public void Sync(Goal goal)
        {
            if (goal.ParentId != Goal.RootGoalId)
            {
                var parentGoal = this[goal.ParentId];
                parentGoal.ChildrenId = parentGoal.ChildrenId.Concat(new Guid[] { goal.Id }).ToArray();
            }
            // Throws if the goal is already indexed.
            this.Add(goal.Id, goal);
        }
    }
}
