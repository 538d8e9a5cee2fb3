// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog, written from its callers
// in src/. Every caller picks a folder, so it always shows a WinForms FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        // The chosen folder.
        public string FileName { get; private set; }

        // Kept only so callers compile; the folder browser has no such options.
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            return Show(null);
        }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            return Show(new OwnerHandle(new WindowInteropHelper(owner).Handle));
        }

        private CommonFileDialogResult Show(System.Windows.Forms.IWin32Window owner)
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = Title;
                dlg.SelectedPath = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
                if (dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
                {
                    // FileName stays null until a folder is chosen here, whereas the real dialog
                    // throws InvalidOperationException when FileName is read before it has closed
                    // with Ok or after it was canceled.
                    FileName = dlg.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
                return CommonFileDialogResult.Cancel;
            }
        }

        private class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
