/*
 * Wraps a Windows Installer view handle that MsiDatabase.OpenView creates for one query. Callers
 * run Execute before Fetch, which returns each result row as an MsiRecord, and can write a record
 * back through Modify. Every native failure becomes an MsiException, and Dispose or the finalizer
 * closes the handle.
 */
using System;
using System.Runtime.InteropServices;
// ReSharper disable UnusedMember.Local

namespace Aras.Installation.ChangeGUID
{
    internal class MsiView : IDisposable
    {
        internal IntPtr Ptr = IntPtr.Zero;

        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr msihandle, IntPtr msirecord);

        ~MsiView()
        {
            Dispose();
        }

        [DllImport("msi.dll")]
        static extern uint MsiViewModify(IntPtr msihandle,
            int modify,
            IntPtr msirecord);

        [DllImport("msi.dll")]
        static extern uint MsiViewFetch(IntPtr msihandle, ref IntPtr msirecord);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr msihandle);
        
        internal void Close()
        {
            var er = (MsiException.ReturnUintError)MsiCloseHandle(Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new  MsiException(er);    
            }
        }

        internal void Execute()
        {
            // A zero record handle binds no parameter values, so the query must not contain ?
            // markers.
            var err = (MsiException.ReturnUintError)MsiViewExecute(Ptr, IntPtr.Zero);
            if (err != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(err);
            }    
        }

        /// <summary>
        /// The MsiModify value is passed as its integer, so its members must match the native
        /// modify modes.
        /// </summary>
        internal void Modify(MsiModify msiModify, MsiRecord rec)
        {
            if (rec == null)
            {
                // A null record is rejected here before any native call is made.
                throw new ArgumentNullException("rec");
            }
            var er = (MsiException.ReturnUintError)MsiViewModify(Ptr, (int)msiModify, rec.Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);
            }
        }

        internal MsiRecord Fetch()
        {
            var rec = new MsiRecord();

            // Each call returns the next row. After the last row msi.dll does not report success,
            // so the end of the results arrives as an MsiException, and callers must catch it to
            // stop looping.
            var er = (MsiException.ReturnUintError)MsiViewFetch(Ptr, ref rec.Ptr);

            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);
            }
            return rec;
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // ignored
            }
            Ptr = IntPtr.Zero;
        }
    }
}
