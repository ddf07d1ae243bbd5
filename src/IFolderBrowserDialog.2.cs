/*
 * Contract for a folder picker dialog with title, initial and default folders and optional
 * multi-selection, shown over an owner window and disposed by the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public interface IFolderBrowserDialog
    {
        String Title { get; set; }
        String InitialFolder { get; set; }
        String DefaultFolder { get; set; }
        String SelectedFolder { get; }

        List<String> SelectedFolders { get; }

        Boolean AllowMultiSelect { get; set; }

        DialogResult ShowDialog(IWin32Window owner);
        void Dispose();
    }
}
