/*
 * Describes a modal folder picker shown over an owner window, set up through title and folder
 * properties, that reports one chosen folder or several when multi-select is allowed.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace BackgroundSwitcher
{
    public interface IFolderBrowserDialog
    {
        DialogResult ShowDialog(IWin32Window owner);
        void Dispose();
        string Title { get; set; }
        string InitialFolder { get; set; }
        string DefaultFolder { get; set; }
        string SelectedFolder { get; }
        List<string> SelectedFolders { get; }
        bool AllowMultiSelect { get; set; }
    }
}
