/*
 * Contracts for picker pages: a nullable folder id, a nullable priority, and a list picker that
 * takes its items as strings and reports the selected one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using LanvoNia;

namespace MelneRiaApp
{
    public interface IFolderPickerPage
    {
        Guid? FolderId { get; }
    }

    public interface IListPickerPage
    {
        string[] Items { set; }
        string SelectedItem { get; }
    }

    public interface IPriorityPickerPage
    {
        int? Priority { get; }
    }
}
