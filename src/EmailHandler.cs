using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Opens the user's mail program with a new message through Simple MAPI, for the user to
    /// address and send. The attachments' descriptions stay in unmanaged memory until Dispose.
    /// </summary>
    public class EmailHandler : IDisposable
    {
        List<string> _attachments = new List<string>();
        IntPtr _files = IntPtr.Zero;
        int _file_count;

        public void AddAttachment(string file)
        {
            _attachments.Add(file);
        }

        /// <summary>
        /// The user closing the mail window unsent is no error. Any other failing code throws a
        /// MAPIException.
        /// </summary>
        public void SendMailPopup(string subject, string body)
        {
            FreeFiles();

            int size = Marshal.SizeOf(typeof(WinAPI.MapiFileDesc));
            _files = Marshal.AllocHGlobal(size * Math.Max(1, _attachments.Count));

            foreach (string attachment in _attachments)
            {
                WinAPI.MapiFileDesc file = new WinAPI.MapiFileDesc();
                file.lpszPathName = attachment;
                file.lpszFileName = Path.GetFileName(attachment);

                Marshal.StructureToPtr(file, new IntPtr(_files.ToInt64() + size * _file_count), false);
                _file_count++;
            }

            WinAPI.MapiMessage message = new WinAPI.MapiMessage();
            message.lpszSubject = subject;
            message.lpszNoteText = body;
            message.nFileCount = _file_count;
            message.lpFiles = _file_count > 0 ? _files : IntPtr.Zero;

            int result = WinAPI.MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, WinAPI.MAPI_DIALOG | WinAPI.MAPI_LOGON_UI, 0);

            if (result != WinAPI.SUCCESS_SUCCESS && result != WinAPI.MAPI_USER_ABORT)
                throw new MAPIException(result);
        }

        void FreeFiles()
        {
            if (_files != IntPtr.Zero)
            {
                int size = Marshal.SizeOf(typeof(WinAPI.MapiFileDesc));

                for (int i = 0; i < _file_count; i++)
                    Marshal.DestroyStructure(new IntPtr(_files.ToInt64() + size * i), typeof(WinAPI.MapiFileDesc));

                Marshal.FreeHGlobal(_files);
                _files = IntPtr.Zero;
                _file_count = 0;
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            FreeFiles();
        }
        #endregion
    }
}
