/*
 * Wraps a native object identifier handle kept in m_impl, built from a predefined enum value, an
 * int array, or an existing pointer. GetRawValue reads the native vector of components into a
 * managed uint array. Dispose and the finalizer both run Dispose(bool), which calls Destroy.
 */
using System;
using System.Runtime.InteropServices;

namespace pdftron.PDF
{
	public partial class ObjectIdentifier : IDisposable
	{
		/// <summary>
		/// Native handle, zero until a constructor sets it, and passed to each native call.
		/// </summary>
		internal IntPtr m_impl = System.IntPtr.Zero;

		public ObjectIdentifier(IntPtr impl_ptr)
		{
			m_impl = impl_ptr;
		}

		/// <summary>Finalizer that frees internal resources.</summary>
		~ObjectIdentifier() { Dispose(false); }

		/// <summary>Disposes the object and releases internal resources.</summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>Protected disposal mechanism that handles resource cleanup.</summary>
		protected virtual void Dispose(bool disposing)
		{
			Destroy();
		}

		/// <summary>Enumerates a list of predefined object identifiers.</summary>
		public enum Predefined 
		{
			e_common_name = 0,
			e_surname = 1,
			e_country_name = 2,
			e_locality_name = 3,
			e_state_or_province_name = 4,
			e_street_address = 5,
			e_organization_name = 6,
			e_organizational_unit_name = 7,
		}

		public uint[] GetRawValue()
		{
			IntPtr retval = IntPtr.Zero;
			Common.PDFNetException.REX(PDFNetPINVOKE.TRN_ObjectIdentifierGetRawValue(m_impl, ref retval));
			IntPtr size = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetSize(retval, ref size);
			// The array length comes from the native vector's size, and each element is read by
			// index.
			uint[] ret = new uint[(int)size];
			for (int i = 0; i < (int)size; ++i)
			{
				IntPtr value = IntPtr.Zero;
				PDFNetPINVOKE.TRN_VectorGetAt(retval, new IntPtr(i), ref value);
				// Each element comes back as a pointer-sized value and is cast down to uint.
				ret[i] = (uint)value;
			}
			// Runs only after every element has been copied into ret.
			PDFNetPINVOKE.TRN_VectorDestroyKeepContents(retval);
			return ret;
		}

		public ObjectIdentifier(ObjectIdentifier.Predefined in_oid_enum)
		{
			m_impl = System.IntPtr.Zero;
			// The enum is passed as its integer value, so e_country_name becomes 2.
			IntPtr retin_oid_enum = new IntPtr((int)in_oid_enum);
			Common.PDFNetException.REX(PDFNetPINVOKE.TRN_ObjectIdentifierCreateFromPredefined(ref retin_oid_enum, ref m_impl));
		}

		public ObjectIdentifier(int[] in_arr)
		{
			m_impl = System.IntPtr.Zero;
			// The buffer holds Length times four bytes, so five components take 20 bytes. It is
			// freed in finally whether creation succeeds or throws.
			IntPtr unmanagedArray = Marshal.AllocHGlobal(in_arr.Length * sizeof(int));
			try
			{
				Marshal.Copy(in_arr, 0, unmanagedArray, in_arr.Length);
				Common.PDFNetException.REX(PDFNetPINVOKE.TRN_ObjectIdentifierCreateFromIntArray(ref unmanagedArray, new IntPtr(in_arr.Length), ref m_impl));
			}
			finally
			{
				Marshal.FreeHGlobal(unmanagedArray);
			}
		}

	}
}
