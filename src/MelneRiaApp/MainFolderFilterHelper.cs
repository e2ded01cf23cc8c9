/*
 * Filters the main folder list by date without removing rows. A folder row is hidden by putting
 * "_" in front of its view model's Id and shown again by taking the prefix off.
 * ToggleActiveFolders flips the on/off flag and reapplies it, while ApplyActiveFolders reapplies
 * the current flag after the list or date changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using LanvoNia;

namespace MelneRiaApp
{
    internal class MainFolderFilterHelper
    {
        private bool _showActiveFoldersOnly;

        /// <summary>
        /// Setting this does not refilter; ApplyActiveFolders must be called afterwards.
        /// </summary>
        public bool ShowActiveFolders { get { return _showActiveFoldersOnly; } set { _showActiveFoldersOnly = value; } }

        public void ToggleActiveFolders(ObservableCollection<MainFolderViewModel> folderItems, FolderCollection folderCollection, DateTime date)
        {
            _showActiveFoldersOnly = !_showActiveFoldersOnly;
            ApplyActiveFolders(folderItems, folderCollection, date);
        }

        public void ApplyActiveFolders(ObservableCollection<MainFolderViewModel> folderItems, FolderCollection folderCollection, DateTime date)
        {
            // Display only those folders and goals that are active today.
            foreach (MainFolderViewModel vm in folderItems)
            {
                // Only rows with no CategoryId are checked; other rows are left as they are.
                if (string.IsNullOrEmpty(vm.CategoryId))
                {
                    // The prefix is stripped before parsing, so hidden rows still map to their
                    // folder.
                    Folder folder = folderCollection[new Guid(RemoveLeadingString(vm.Id, "_"))];
                    while (folder.HasSameDateAsParent) folder = folderCollection[folder.ParentId];
                    // The date test uses the nearest ancestor with its own dates, found by the
                    // loop above, and is inclusive at both ends.
                    if (_showActiveFoldersOnly)
                    {
                        if (folder.StartDate > date || folder.EndDate < date)
                            HideFolder(vm);
                        else
                            ShowFolder(vm);
                    }
                    else
                    {
                        ShowFolder(vm);
                    }
                }
            }
        }

        private void ShowFolder(MainFolderViewModel folder)
        {
            folder.Id = RemoveLeadingString(folder.Id, "_");
        }

        private void HideFolder(MainFolderViewModel folder)
        {
            // The check keeps repeated applies from stacking prefixes such as "__id".
            if (!folder.Id.StartsWith("_"))
            {
                folder.Id = "_" + folder.Id;
            }
        }

        private string RemoveLeadingString(string s, string value)
        {
            // Removes one leading copy only: "_ab" gives "ab", and "ab" is returned unchanged.
            return !s.StartsWith(value) ? s : s.Substring(value.Length, s.Length - value.Length);
        }
    }
}
