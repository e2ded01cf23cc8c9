/*
 * Builds and maintains the flat, indented folder list made of MainFolderViewModel rows. Process
 * rebuilds the list from scratch: each top-level child of the given folder becomes a category
 * header, and its descendants follow depth-first. Depth is encoded as two leading spaces per level
 * in Name. Sync later places a single folder into the existing list without a rebuild. It finds
 * the parent's block by id and reads depths back from those leading spaces, so the Name prefix is
 * the only record of depth the list keeps. Both use the same order key and sort direction, so an
 * inserted row lands where a rebuild would put it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using LanvoNia;

namespace MelneRiaApp
{
    public static class MainFolderViewModelUtil
    {
        /// <summary>
        /// Spaces per indentation level. Sync divides prefix lengths by this value to recover a
        /// depth.
        /// </summary>
        private const int WHITESPACES = 2;

        public static void Sync(ObservableCollection<MainFolderViewModel> items, Folder newFolder, Folder prevFolder, FolderCollection folderCollection)
        {
            // The new folder's parent id, matched against header CategoryIds and folder-row Ids to
            // find where its siblings are.
            var categoryId = newFolder.ParentId.ToString();
            var orderKey = ToFolderOrderKey(newFolder);
            // Null until the parent row is found. After that it holds the indent prefix of the
            // parent's children, which is empty under a header.
            string whitespaces = null;


            for (int i = 0; i < items.Count; i++)
            {
                // Inside the parent's block: stop at the first row that is shallower, a category
                // header, or a sibling whose key sorts at or after the new one; deeper rows are
                // the siblings' own children. A hidden row's id starts with "_".
                if (whitespaces != null)
                {
                    bool found = false;
                    if (!items[i].Name.StartsWith(whitespaces)
                        || !String.IsNullOrEmpty(items[i].CategoryId))
                    {
                        found = true;
                    }
                    else if (!items[i].Name.StartsWith(whitespaces + " "))
                    {
                        // Only rows at exactly the sibling depth reach this point. Hidden rows
                        // carry "_" before the id, so it is stripped before parsing. Siblings
                        // missing from folderCollection are passed over.
                        var folderId = new Guid(items[i].Id.TrimStart('_'));
                        if (folderCollection.ContainsKey(folderId))
                        {
                            found = CompareOrderKeys(orderKey, ToFolderOrderKey(folderCollection[folderId])) <= 0;
                        }
                    }

                    if (found)
                    {
                        // Depth is recovered from the prefix; for example, four spaces divided by
                        // 2 gives depth 2.
                        items.Insert(i, CreateMainFolderViewModel(newFolder, whitespaces.Length/WHITESPACES));
                        return;
                    }
                    continue;
                }

                // A header whose CategoryId is the parent: its children sit at depth 0 with no
                // indent.
                if (items[i].CategoryId == categoryId)
                {
                    whitespaces = String.Empty;
                    continue;
                }

                if (items[i].Id == categoryId || items[i].Id == "_" + categoryId)
                {
                    int indent = 0;
                    // Example: a parent Name of "  Work" has 2 leading spaces, so it is at depth
                    // 1, and its children get depth 2, which is 4 spaces.
                    while (items[i].Name[indent] == ' ')
                    {
                        indent++;
                    }
                    whitespaces = ToWhitespace(indent / WHITESPACES + 1);
                }
            }

            // Only a new folder is appended when no place was found, and only under a parent
            // that is listed.
            if (prevFolder == null && whitespaces != null)
            {
                items.Add(CreateMainFolderViewModel(newFolder, whitespaces.Length / WHITESPACES));
            }

        }

        public static void Process(ObservableCollection<MainFolderViewModel> items, Folder folder, Guid excludeId, bool checkGoals)
        {
            // This is a full rebuild, so any rows Sync inserted earlier are discarded.
            items.Clear();
            foreach (var childFolder in folder.Children)
            {
                // Depth -1 makes each top-level child a header row. Top-level children keep
                // folder.Children order; only deeper levels are sorted.
                ProcessFolder(items, childFolder, excludeId, checkGoals, -1);
            }
        }

        private static void ProcessFolder(ObservableCollection<MainFolderViewModel> items, Folder folder, Guid excludeId, bool checkGoals, int depth)
        {
            // Skips the excluded folder together with its whole subtree.
            if (folder.Id == excludeId)
                return;

            if (depth == -1)
            {
                items.Add(new MainFolderViewModel { CategoryId = folder.Id.ToString(), Name = folder.Name });
            }
            else
            {
                items.Add(CreateMainFolderViewModel(folder, depth));
            }

            // With checkGoals set, a non-root folder that has no goals still gets its own row, but
            // its children are left out.
            if (checkGoals && folder.Goals.Length == 0 && folder.Id != Folder.RootFolderId)
                return;

            foreach (var childFolder in OrderBy(folder.Children))
            {
                ProcessFolder(items, childFolder, excludeId, checkGoals, depth + 1);
            }
        }

        private static MainFolderViewModel CreateMainFolderViewModel(Folder folder, int depth)
        {
            return new MainFolderViewModel
                       {
                           Id = folder.Id.ToString(),
                           Name = ToWhitespace(depth) + folder.Name,
                           DateRange = ToDateRange(folder),
                           LocalChangeTime = folder.IsLocal
                       };
        }

        private static IOrderedEnumerable<Folder> OrderBy(Folder[] folders)
        {
            // Sorts ascending or descending by the same key that CompareOrderKeys uses in Sync.
            return App.AppSettings.SortOrder == (int) AppSettings.SortOrderEnum.Ascending 
                ? folders.OrderBy(f => ToFolderOrderKey(f))
                : folders.OrderByDescending(f => ToFolderOrderKey(f));
        }

        private static int CompareOrderKeys(DateTime key1, DateTime key2)
        {
            return App.AppSettings.SortOrder == (int)AppSettings.SortOrderEnum.Ascending
                ? key1.CompareTo(key2)
                : key2.CompareTo(key1);
        }

        private static DateTime ToFolderOrderKey(Folder folder)
        {
            // Any setting other than StartDate, including unknown values, falls back to EndDate.
            switch ((AppSettings.FolderOrderByEnum)App.AppSettings.FolderOrderBy)
            {
                case AppSettings.FolderOrderByEnum.StartDate:
                    return folder.StartDate;
                case AppSettings.FolderOrderByEnum.EndDate:
                default:
                    return folder.EndDate;
            }
        }

        private static string ToWhitespace(int depth)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < depth*WHITESPACES; i++)
            {
                sb.Append(' ');
            }

            return sb.ToString();
        }

        private static string ToDateRange(Folder folder)
        {
            // A folder whose dates match its parent's shows no range.
            if (folder.HasSameDateAsParent)
                return string.Empty;

            return ToDateRange(folder.StartDate, folder.EndDate);
        }

        public static string ToDateRange(DateTime startDate, DateTime endDate)
        {
            StringBuilder sb = new StringBuilder();
            // MinValue and MaxValue bounds stand for open-ended dates and are left out. Example:
            // with no start and an end in the current year, the result is "- " followed by the
            // MM/dd end. An end that is not after the start is dropped, so a one-day range shows
            // only the start.
            if (startDate > DateTimeEx.MinValue)
            {
                sb.Append(ToDateRange(startDate));
            }

            if (endDate < DateTimeEx.MaxValue && endDate > startDate)
            {
                sb.Append(sb.Length == 0 ? "- " : " - ");
                sb.Append(ToDateRange(endDate));
            }

            return sb.ToString();
        }

        private static string ToDateRange(DateTime date)
        {
            // Dates outside the current year use the culture's short date pattern, so the year
            // shows; dates in the current year omit it.
            if (date.Year != DateTime.Today.Year)
            {
                return date.ToString("d");
            }

            return date.ToString("MM/dd");
        }
    }
}
