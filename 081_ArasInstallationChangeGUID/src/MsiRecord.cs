/*
 * Wraps a Windows Installer record handle, as filled in by MsiView.Fetch, and reads or writes one
 * string field at a time. GetString asks for the length before copying the value. Every native
 * failure becomes an MsiException, and Dispose or the finalizer closes the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Aras.Installation.ChangeGUID
{
    internal class MsiRecord : IDisposable
    {
        internal IntPtr Ptr = IntPtr.Zero;

        ~MsiRecord()
        {
            Dispose();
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
        private static extern uint MsiRecordGetString(IntPtr msihandle, uint field, StringBuilder strVal, ref uint sizeOfStrVal);

        internal string GetString(uint field)
        {
            // With a size of zero, the first call reports ErrorMoreData and writes the needed
            // length, without the terminating null, into sizeOfStrVal.
            uint sizeOfStrVal = 0;
            var strVal = new StringBuilder();
            strVal.Append('1');

            var er = (MsiException.ReturnUintError)MsiRecordGetString(Ptr, field, strVal, ref sizeOfStrVal);
            if (er == MsiException.ReturnUintError.ErrorMoreData)
            {
                // This adds room for the terminator: for a 5-character value the call reports 5,
                // the buffer is sized 6, and the second call copies the whole value.
                sizeOfStrVal++;
                strVal  = new StringBuilder((int)sizeOfStrVal);
                strVal.Append('1');
                er = (MsiException.ReturnUintError)MsiRecordGetString(Ptr, field, strVal, ref sizeOfStrVal);
            }

            // Any other result from either call, including a second ErrorMoreData, is thrown.
            if (er != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(er);
            }
            return strVal.ToString();
        }

        [DllImport("msi.dll")]
        private static extern uint MsiRecordSetString(IntPtr msihandle, uint field, StringBuilder strVal);

        /// <summary>
        /// This only changes the record in memory; MsiView.Modify is what applies a record to a
        /// table.
        /// </summary>
        internal void SetString(uint field, string strVal)
        {
            var value = new StringBuilder(strVal);
            var err = (MsiException.ReturnUintError)MsiRecordSetString(Ptr, field, value);
            if (err != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(err);
            }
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
