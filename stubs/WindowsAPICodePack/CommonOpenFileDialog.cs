// Stand-in for CommonOpenFileDialog of the Windows API Code Pack package, which no registry here
// serves: the members that Recordings.Download calls, handed on to Windows Forms' dialogs.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// Windows Forms' dialogs keep no list of their own, so this is only kept.
        /// </summary>
        public bool AddToMostRecentlyUsedList { get; set; }

        /// <summary>
        /// Windows Forms' dialogs give file-system items alone, so this is only kept.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>
        /// The chosen folder for a folder picker, else the chosen file.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (this.IsFolderPicker)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    this.FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    this.FileName = dialog.FileName;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
