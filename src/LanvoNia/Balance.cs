/*
 * Holds one weekly goal hour count for each of the five categories, serialized as a data contract.
 * The indexer reads a count by category folder id, matching Folder's fixed ids and throwing for
 * any other id. Equals compares all five counts, and GetHashCode packs them into one int.
 */
using System;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// Weekly goal hours for each of the five categories.
    /// </summary>
    [DataContract]
    public class Balance
    {
        #region Constructors

        public Balance()
        {
        }

        public Balance(int workHours, int familyHours, int friendsHours, int healthHours, int spiritHours)
        {
            WorkHours = workHours;
            FamilyHours = familyHours;
            FriendsHours = friendsHours;
            HealthHours = healthHours;
            SpiritHours = spiritHours;
        }

        #endregion

        #region Properties

        [DataMember]
        public int WorkHours { get; set; }

        [DataMember]
        public int FamilyHours { get; set; }

        [DataMember]
        public int FriendsHours { get; set; }

        [DataMember]
        public int HealthHours { get; set; }

        [DataMember]
        public int SpiritHours { get; set; }

        /// <summary>
        /// The goal hours of the category with the given folder id.
        /// </summary>
        public int this[Guid categoryId]
        {
            get
            {
                if (categoryId == Folder.WorkFolderId)
                    return WorkHours;
                if (categoryId == Folder.FamilyFolderId)
                    return FamilyHours;
                if (categoryId == Folder.FriendsFolderId)
                    return FriendsHours;
                if (categoryId == Folder.HealthFolderId)
                    return HealthHours;
                if (categoryId == Folder.SpiritFolderId)
                    return SpiritHours;
                // The root folder's id and every user folder's id end here, since only the five
                // category ids are matched above.
                throw new ArgumentException("categoryId is not a category");
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            Balance other = obj as Balance;
            // Null or a non-Balance object gives false. Every one of the five counts must match.
            return other != null && WorkHours == other.WorkHours && FamilyHours == other.FamilyHours &&
                FriendsHours == other.FriendsHours && HealthHours == other.HealthHours && SpiritHours == other.SpiritHours;
        }

        public override int GetHashCode()
        {
            // Each count is shifted 6 bits further than the last, so Work 10 and Family 2 give 10
            // ^ 128 = 138. Counts above 63 share bits with the next field, and bits shifted past
            // 32 are dropped, but Equals still decides equality.
            return WorkHours ^ (FamilyHours << 6) ^ (FriendsHours << 12) ^ (HealthHours << 18) ^ (SpiritHours << 24);
        }
    }
}
