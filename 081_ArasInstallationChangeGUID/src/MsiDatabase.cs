/*
 * Wraps an open Windows Installer database handle held in Ptr and turns each native status code
 * into an MsiException. OpenView and SummaryInformation create child wrappers whose handles the
 * native calls fill in through ref fields. Commit saves changes, and Dispose or the finalizer
 * closes the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Installation.ChangeGUID
{
    internal class MsiDatabase : IDisposable
    {
        /// <summary>
        /// Native database handle that every method passes straight to msi.dll, so it must already
        /// hold an open handle; Dispose sets it back to zero.
        /// </summary>
        internal IntPtr Ptr = IntPtr.Zero;

        ~MsiDatabase()
        {
            Dispose();
        }

        [DllImport("msi.dll")]
        static extern uint MsiDatabaseCommit(IntPtr msihandle);

        public void Commit()
        {
            // The uint result is cast to the enum, so a code with no named member still compares
            // unequal to ErrorSuccess and is thrown.
            var er = (MsiException.ReturnUintError)MsiDatabaseCommit(Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);    
            }
        }

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr msihandle);

        public void Close()
        {
            var er = (MsiException.ReturnUintError)MsiCloseHandle(Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);    
            } 
        }

        [DllImport("msi.dll")]
        private static extern uint MsiDatabaseOpenView(IntPtr msihandle, string query, ref IntPtr msihadle);

        internal MsiView OpenView(string query)
        {
            var view = new MsiView();
            // The native call writes the new view handle into view.Ptr through the ref field; on
            // failure the view is never returned.
            var er = (MsiException.ReturnUintError)MsiDatabaseOpenView(Ptr, query, ref view.Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);
            }
            return view;
        }

        [DllImport("msi.dll")]
        private static extern uint MsiGetSummaryInformation(IntPtr msihandle,string path,uint uCnt, ref IntPtr msihadle);

        public MsiSummaryInformation SummaryInformation()
        {
            // A nonzero update count opens the summary stream for writing and caps how many
            // properties may be changed through the returned handle.
            const int maxProperties = 20;
            var info = new MsiSummaryInformation();
            // The path is empty because the database handle already identifies the source.
            var er = (MsiException.ReturnUintError)MsiGetSummaryInformation(Ptr, string.Empty, maxProperties, ref info.Ptr);
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);
            }
            return info;
        }

        public void Dispose()
        {
            try
            {
                // Dispose only closes the handle and does not commit; any close error is swallowed
                // and Ptr is cleared either way.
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
