/*
 * Edits the summary information stream of an MSI database through a handle that
 * MsiDatabase.SummaryInformation opens for update. Setting RevisionNumber writes a string property
 * through the native setter. Persist writes pending changes back into the database. Close persists
 * before closing the handle, so disposing the object or letting the finalizer run also saves
 * edits. Native failures become MsiException, except inside Dispose, which swallows them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
// ReSharper disable UnusedMember.Local

namespace Aras.Installation.ChangeGUID
{
    /// <summary>
    /// This class provides access to summary information stored in MSI database.
    /// </summary>
    internal class MsiSummaryInformation : IDisposable
    {
        // ReSharper disable once InconsistentNaming
        private enum VType
        {
            //
            // Summary of VARIANT->vt
            //

            Empty = 0,
            Null = 1,
            Int2 = 2,
            Int4 = 3,
            Real4 = 4,
            Real8 = 5,
            Cy = 6,
            Date = 7,
            BStr = 8,
            Dispatch = 9,
            Error = 10,
            Bool = 11,
            Variant = 12,
            Unknown = 13,
            Decimal = 14,
            Int1 = 16,
            UInt1 = 17,
            UInt2 = 18,
            UInt4 = 19,
            Int8 = 20,
            UInt8 = 21,
            Int = 22,
            UInt = 23,
            Void = 24,
            HResult = 25,
            Ptr = 26,
            SafeArray = 27,
            CArray = 28,
            UserDefined = 29,
            /// <summary>
            /// LpStr, 30, is the only member this class uses.
            /// </summary>
            LpStr = 30,
            LpwStr = 31,

            FileTime = 64,
            Blob = 65,
            Stream = 66,
            Storage = 67,
            StreamedObject = 68,
            StoredObject = 69,
            BlobObject = 70,
            Cf = 71,
            ClsId = 72,

            /// <summary>
            /// Vector, Array and ByRef are flag bits OR-ed onto a base type, and TypeMask keeps the
            /// low 12 bits: Vector|LpStr is 0x101E, which masks back to 0x1E, LpStr.
            /// </summary>
            Vector = 0x1000,
            Array = 0x2000,
            ByRef = 0x4000,
            Reserved = 0x8000,
            Illegal = 0xffff,
            IllegalMasked = 0xfff,
            TypeMask = 0xfff,
        }

        // ReSharper disable once InconsistentNaming
        private enum SiProperty
        {
            /// <summary>
            /// Of these IDs, this class uses only RevisionNumber, 9.
            /// </summary>
            Codepage = 1,
            Title = 2,
            Subject = 3,
            Author = 4,
            Keywords = 5,
            Comments = 6,
            Template = 7,
            LastSavedBy = 8,
            RevisionNumber = 9,
            Unknown1 = 10,
            LastPrinted = 11,
            CreateTime = 12,
            LastSave = 13,
            PageCount = 14,
            WordCount = 15,
            CharacterCount = 16,
            Unknown2 = 17,
            CreatingApplication = 18,
            Security = 19,
            Unknown3 = 20
        }

        #region Ptr

        /// <summary>
        /// Summary handle, filled in by MsiDatabase.SummaryInformation through a ref argument;
        /// Dispose sets it back to zero.
        /// </summary>
        internal IntPtr Ptr = IntPtr.Zero;

        #endregion

        #region Constructor, Destructor etc.


        /// <summary>
        /// Constructor. Internal for use from MsiDatabase
        /// </summary>
        internal MsiSummaryInformation()
        {
        }

        /// <summary>
        /// Destructor. Normally the user of this class calls <see cref="Dispose()"/>.
        /// </summary>
        ~MsiSummaryInformation()
        {
            // Because Dispose goes through Close, the finalizer also persists pending edits.
            Dispose();
        }

        #endregion

        #region DllImports

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa369349(VS.85).aspx
        /// </summary>
        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr msihandle);

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa370859(VS.85).aspx
        /// </summary>
        [DllImport("msi.dll")]
        private static extern uint MsiSummaryInfoPersist(IntPtr msihandle);
        
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa372102(VS.85).aspx
        /// </summary>
        [DllImport("msi.dll")]
        private static extern uint MsiSummaryInfoSetProperty(IntPtr msihandle, uint propId, uint propType, int intVal,
                                                   ref uint filetimeVal, StringBuilder strVal);
        #endregion

        #region C# API

        /// <summary>
        /// This property is write-only. Each assignment calls the native setter at once and nothing
        /// is cached here; the change is written back by Persist or Close.
        /// </summary>
        public string RevisionNumber
        {
            set
            {
                const uint pid = (uint)SiProperty.RevisionNumber; //  GUID
                const uint vType = (uint)VType.LpStr; // type VT_LPSTR
                // The integer and FILETIME arguments are ignored for a VT_LPSTR property, but the
                // ref parameter still needs a variable to point at.
                uint filetimeVal = 0;
                var strVal = new StringBuilder(value);
                var err =
                    (MsiException.ReturnUintError)
                        MsiSummaryInfoSetProperty(Ptr, pid, vType, 0, ref filetimeVal, strVal);
                if (err != MsiException.ReturnUintError.ErrorSuccess)
                {
                    throw new MsiException(err);
                }
            }
        }

        /// <summary>
        /// Explicitly frees all of the resources associated with
        /// the MsiSummaryInformation object
        /// </summary>
        public void Close()
        {
            // Persist runs before the handle closes so that edits are written first. If Persist
            // throws, MsiCloseHandle is not reached and the handle stays open.
            Persist();
            var err = (MsiException.ReturnUintError)MsiCloseHandle(Ptr);
            if (err != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(err);
            }
        }

        public void Persist()
        {
            var err = (MsiException.ReturnUintError) MsiSummaryInfoPersist(Ptr);
            if (err != MsiException.ReturnUintError.ErrorSuccess)
            {
                throw new MsiException(err);
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Frees resources associated with this object
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Because Close persists, Dispose saves pending changes; a failure in either step
                // is swallowed, and Ptr is cleared regardless.
                Close();
            }
            catch (Exception)
            {
            }
            Ptr = IntPtr.Zero;
        }

        #endregion
    }
}
