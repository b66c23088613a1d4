namespace pdftron.PDF 
{
using System;
using pdftron.Crypt;
using pdftron.SDF;
using pdftron.Filters;
using pdftronprivate.trn;
using pdftron.Common;

/// <summary>
/// A data structure used to sign PDF documents. 
/// We recommend using X509Certificate as an input in conjunction with a SignatureHandler that includes
/// PKCS7 signing functionality rather than directly creating compliant approval signatures with an 
/// X509Certificate as an input.
/// </summary>
public partial class X509Certificate : IDisposable
{
	/// <summary>
	/// This is the native peer pointer. It stays zero until the constructor stores the pointer it
	/// is given, and every method here passes it to native calls.
	/// </summary>
	internal IntPtr m_impl = IntPtr.Zero;

	/// <summary>
	/// This constructor expects a pointer to a native C++ PDFNetC object. 
	/// The constructor is used internally by PDFNet wrappers and it is not
	/// intended for public use.
	/// </summary>
	public X509Certificate(IntPtr impl_ptr) { m_impl = impl_ptr; }

	/// <summary>
	/// Destructor. 
	/// </summary>
	~X509Certificate() { Dispose(false); }

	/// <summary>
	/// Dispose method releases peer native C++ PDFNetC object, which also will release any allocated memory.
	/// </summary>
	public void Dispose() { Dispose(true); }

	/// <summary>
	/// The virtual Dispose method for this class.  See also Dispose().
	/// </summary>
	/// <param name="disposing">If true, dispose managed resources.</param>
	protected virtual void Dispose(bool disposing)
	{
		// The finalizer and Dispose both reach this line, and the disposing flag is not consulted.
		// The native object is released the same way on both paths.
		Destroy();
	}

	/// <summary>
	/// Get the issuer field in the X509 certificate.
	/// 
	/// The Distinguished Name (DN) is a hierarchical naming scheme used by X509 certificates.
	/// </summary>
	/// <returns>The issuer field value</returns>
	public X501DistinguishedName GetIssuerField()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetIssuerField(m_impl, ref result));
		// The returned name wraps its own native object, which this wrapper then owns. Dispose it
		// separately from the certificate.
		return new X501DistinguishedName(result);
	}

	/// <summary>
	/// Get the subject field in the X509 certificate.
	/// 
	/// The Distinguished Name (DN) is a hierarchical naming scheme used by X509 certificates.
	/// </summary>
	/// <returns>The subject field value</returns>
	public X501DistinguishedName GetSubjectField()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetSubjectField(m_impl, ref result));
		// This is a separate native object from the issuer name, and it needs its own Dispose.
		return new X501DistinguishedName(result);
	}

	/// <summary>
	/// The time the certificate becomes valid, represented as the number of seconds since
	/// midnight, January 1, 1970 which is also known as the epoch.
	/// </summary>
	/// <returns>The time the certificate becomes valid</returns>
	public long GetNotBeforeEpochTime()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetNotBeforeEpochTime(m_impl, ref result));
		// The seconds count comes back in a pointer-sized slot and is widened to long. For
		// example, 86400 means one day after the epoch.
		return result.ToInt64();
	}

	/// <summary>
	/// The time the certificate becomes invalid, represented as the number of seconds since
	/// midnight, January 1, 1970 which is also known as the epoch.
	/// </summary>
	/// <returns>The time the certificate becomes invalid</returns>
	public long GetNotAfterEpochTime()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetNotAfterEpochTime(m_impl, ref result));
		return result.ToInt64();
	}

	/// <summary>
	/// The raw integer representation of the X509 certificate version, which is 0 for V1, 1 for V2, and so on.
	/// This raw integer is encoded in the ASN.1 of the certificate, and is mostly useful for debugging.
	/// </summary>
	/// <returns>The X509 version number</returns>
	public int GetRawX509VersionNumber()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetRawX509VersionNumber(m_impl, ref result));
		// The raw value is one less than the familiar version, so a result of 2 means V3. ToInt32
		// throws OverflowException on a 64-bit process if the value falls outside the int range.
		return result.ToInt32();
	}

	/// <summary>
	/// Returns the X509 certificate information in a printable string representation.
	/// This is used for debugging.
	/// </summary>
	/// <returns>The printable string representation of the certificate</returns>
	public new string ToString()
	{
		UString str = new UString();
		// The UString starts empty. The native call fills its handle, and ConvToManagedStr copies
		// the text into a managed string.
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateToString(m_impl, ref str.mp_impl));
		return str.ConvToManagedStr();
	}

	/// <summary>
	/// Computes a fingerprint of the X509 certificate.
	/// </summary>
	/// <param name="in_digest_algorithm">Digest algorithm used to produce the fingerprint.</param>
	/// <returns>The certificate fingerprint</returns>
	public string GetFingerprint(DigestAlgorithm.Type in_digest_algorithm)
	{
		UString str = new UString();
		// The enum value is passed to the native side as a pointer-sized integer by reference, to
		// match the native signature.
		IntPtr digest_algorithm = (IntPtr)(int)in_digest_algorithm;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetFingerprint(m_impl, ref digest_algorithm, ref str.mp_impl));
		return str.ConvToManagedStr();
	}

	/// <summary>
	/// Get the serial number of the certificate.
	/// </summary>
	/// <returns>The serial number of the certificate</returns>
	public byte[] GetSerialNumber()
	{
		IntPtr vector = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetSerialNumber(m_impl, ref vector));
		IntPtr size = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(vector, ref size);
		byte[] array = new byte[(uint)(int)size];
		// The native vector hands back each element widened into an IntPtr, so the cast keeps only
		// its low eight bits: an element holding 0xAB reads as 171 and is stored as the byte 0xAB.
		// An empty vector gives a zero-length array and the loop never runs.
		for (int i = 0; (long)i < (long)size; i++)
		{
			IntPtr item = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(vector, (IntPtr)i, ref item);
			array[i] = (byte)(int)item;
		}
		// Only the vector container is released here, and only after every element has been read.
		// Releasing it earlier would leave nothing to read from.
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(vector);
		return array;
	}

	/// <summary>
	/// Gets an array of extensions for the certificate.
	/// </summary>
	/// <returns>An array containing the extensions for the certificate.</returns>
	public X509Extension[] GetExtensions()
	{
		IntPtr vector = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetExtensions(m_impl, ref vector));
		IntPtr size = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(vector, ref size);
		X509Extension[] array = new X509Extension[(uint)(int)size];
		for (int i = 0; (long)i < (long)size; i++)
		{
			IntPtr item = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(vector, (IntPtr)i, ref item);
			// Each element pointer becomes owned by its own X509Extension, which releases it when
			// disposed. The caller should dispose every extension in the returned array.
			array[i] = new X509Extension(item);
		}
		// The element pointers are kept alive by the wrappers built above, so this runs only after
		// the loop.
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(vector);
		return array;
	}

	/// <summary>
	/// Get a DER-encoded binary blob representation of the certificate.
	/// </summary>
	/// <returns>A blob containing the DER-encoded certificate</returns>
	public byte[] GetData()
	{
		IntPtr vector = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509CertificateGetData(m_impl, ref vector));
		IntPtr size = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(vector, ref size);
		// The length comes from the native size narrowed through int and then uint, and each byte
		// is copied one native call at a time.
		byte[] array = new byte[(uint)(int)size];
		for (int i = 0; (long)i < (long)size; i++)
		{
			IntPtr item = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(vector, (IntPtr)i, ref item);
			array[i] = (byte)(int)item;
		}
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(vector);
		return array;
	}
};

/// <summary>
/// Represents a distinguished name (DN), which is a hierarchical naming scheme used by
/// certain certificate standards such as X509 certificates.
/// </summary>
public partial class X501DistinguishedName : IDisposable
{
	internal IntPtr m_impl = IntPtr.Zero;

	/// <summary>
	/// This constructor expects a pointer to a native C++ PDFNetC object. 
	/// The constructor is used internally by PDFNet wrappers and it is not
	/// intended for public use.
	/// </summary>
	public X501DistinguishedName(IntPtr impl_ptr) { m_impl = impl_ptr; }

	/// <summary>
	/// Destructor. 
	/// </summary>
	~X501DistinguishedName() { Dispose(false); }

	/// <summary>
	/// Dispose method releases peer native C++ PDFNetC object, which also will release any allocated memory.
	/// </summary>
	public void Dispose() { Dispose(true); }

	/// <summary>
	/// The virtual Dispose method for this class.  See also Dispose().
	/// </summary>
	/// <param name="disposing">If true, dispose managed resources.</param>
	protected virtual void Dispose(bool disposing)
	{
		// Releases the native object on both the finalizer and the Dispose path, with disposing
		// unused.
		Destroy();
	}

	/// <summary>
	/// Tests whether an attribute is present.
	/// </summary>
	/// <param name="in_oid">The OID of the attribute to test</param>
	/// <returns>True iff the attribute is present</returns>
	public bool HasAttribute(ObjectIdentifier in_oid)
	{
		bool out_contains_attribute = false;
		// in_oid.m_impl is read directly, so a null in_oid throws NullReferenceException before
		// any native call.
		PDFNetException.REX(PDFNetPINVOKE.TRN_X501DistinguishedNameHasAttribute(m_impl, in_oid.m_impl, ref out_contains_attribute));
		return out_contains_attribute;
	}

	/// <summary>
	/// Returns a list of values for the attribute with the given OID. The values are returned as strings.
	/// </summary>
	/// <param name="in_oid">The OID of the attribute to get values for.</param>
	/// <returns>An array of values for the attribute with the given OID.</returns>
	public string[] GetStringValuesForAttribute(ObjectIdentifier in_oid)
	{
		IntPtr unique = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X501DistinguishedNameGetStringValuesForAttribute(m_impl, in_oid.m_impl, ref unique));
			
		IntPtr vectorSize = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(unique, ref vectorSize);
		// ToInt32 on a 64-bit process throws OverflowException if the size does not fit in an int.
		// A size of zero yields an empty array, and the vector is still destroyed.
		int size = vectorSize.ToInt32();
		string[] result = new string[size];

		for (int i = 0; i < size; ++i)
		{
			IntPtr uString = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(unique, new IntPtr(i), ref uString);
			// Each element is a native string handle. It is wrapped in a UString and converted to
			// a managed string before the vector is released.
			result[i] = new UString(uString).ConvToManagedStr();
		}
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(unique);

		return result;
	}

	/// <summary>
	/// Gets all attributes and values in the distinguished name.
	/// </summary>
	/// <returns>All the X501 attribute and value pairs in the distinguished name.</returns>
	public X501AttributeTypeAndValue[] GetAllAttributesAndValues()
	{
		IntPtr vector = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X501DistinguishedNameGetAllAttributesAndValues(m_impl, ref vector));
		IntPtr size = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(vector, ref size);
		X501AttributeTypeAndValue[] array = new X501AttributeTypeAndValue[(uint)(int)size];
		for (int i = 0; (long)i < (long)size; i++)
		{
			IntPtr item = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(vector, (IntPtr)i, ref item);
			// Each attribute wrapper takes its element pointer and releases it on its own Dispose.
			array[i] = new X501AttributeTypeAndValue(item);
		}
		// The container is dropped only after the loop, while the element pointers live on in the
		// wrappers.
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(vector);
		return array;
	}
};

/// <summary> 
/// Represents a pair of an attribute type and its string-encoded value.
/// </summary>
public partial class X501AttributeTypeAndValue : IDisposable
{
	internal IntPtr m_impl = IntPtr.Zero;

	/// <summary>
	/// This constructor expects a pointer to a native C++ PDFNetC object. 
	/// The constructor is used internally by PDFNet wrappers and it is not
	/// intended for public use.
	/// </summary>
	public X501AttributeTypeAndValue(IntPtr impl_ptr) { m_impl = impl_ptr; }

	/// <summary>
	/// Destructor. 
	/// </summary>
	~X501AttributeTypeAndValue() { Dispose(false); }

	/// <summary>
	/// Dispose method releases peer native C++ PDFNetC object, which also will release any allocated memory.
	/// </summary>
	public void Dispose() { Dispose(true); }

	/// <summary>
	/// The virtual Dispose method for this class.  See also Dispose().
	/// </summary>
	/// <param name="disposing">If true, dispose managed resources.</param>
	protected virtual void Dispose(bool disposing)
	{
		// This follows the same release path as the other wrappers in this file, ignoring
		// disposing.
		Destroy();
	}

	/// <summary>
	/// Gets the OID of the attribute's type.
	/// </summary>
	/// <returns>The attribute's type OID</returns>
	public ObjectIdentifier GetAttributeTypeOID()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X501AttributeTypeAndValueGetAttributeTypeOID(m_impl, ref result));
		// The OID is returned as a new wrapper that owns its native pointer.
		return new ObjectIdentifier(result);
	}

	/// <summary>
	/// Gets the value of the attribute as a string.
	/// </summary>
	/// <returns>The attribute's value</returns>
	public string GetStringValue()
	{
		UString str = new UString();
		PDFNetException.REX(PDFNetPINVOKE.TRN_X501AttributeTypeAndValueGetStringValue(m_impl, ref str.mp_impl));
		return str.ConvToManagedStr();
	}
};

/// <summary>
/// Represents an X509 X.509 certificate extension.
/// </summary>
public partial class X509Extension : IDisposable
{
	internal IntPtr m_impl = IntPtr.Zero;

	/// <summary>
	/// This constructor expects a pointer to a native C++ PDFNetC object. 
	/// The constructor is used internally by PDFNet wrappers and it is not
	/// intended for public use.
	/// </summary>
	public X509Extension(IntPtr impl_ptr) { m_impl = impl_ptr; }

	/// <summary>
	/// Destructor. 
	/// </summary>
	~X509Extension() { Dispose(false); }

	/// <summary>
	/// Dispose method releases peer native C++ PDFNetC object, which also will release any allocated memory.
	/// </summary>
	public void Dispose() { Dispose(true); }

	/// <summary>
	/// The virtual Dispose method for this class.  See also Dispose().
	/// </summary>
	/// <param name="disposing">If true, dispose managed resources.</param>
	protected virtual void Dispose(bool disposing)
	{
		// This follows the same release path as the other wrappers in this file, ignoring
		// disposing.
		Destroy();
	}

	/// <summary>
	/// Gets whether the extension is critical.
	/// </summary>
	/// <returns>True iff the extension is critical</returns>
	public bool IsCritical()
	{
		bool out_is_critical = false;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509ExtensionIsCritical(m_impl, ref out_is_critical));
		return out_is_critical;
	}

	/// <summary>
	/// Gets the OID of the extension.
	/// </summary>
	/// <returns>The extension's OID</returns>
	public ObjectIdentifier GetObjectIdentifier()
	{
		IntPtr result = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509ExtensionGetObjectIdentifier(m_impl, ref result));
		return new ObjectIdentifier(result);
	}

	/// <summary>
	/// A debug function: Creates an ASN.1 string representation of the extension.
	/// </summary>
	/// <returns>The extension's ASN.1 data</returns>
	public new string ToString()
	{
		UString str = new UString();
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509ExtensionToString(m_impl, ref str.mp_impl));
		return str.ConvToManagedStr();
	}

	/// <summary>
	/// Get the DER-encoded binary blob representation of the extension's data.
	/// </summary>
	/// <returns>A blob containing the extension's DER-encoded data</returns>
	public byte[] GetData()
	{
		IntPtr vector = IntPtr.Zero;
		PDFNetException.REX(PDFNetPINVOKE.TRN_X509ExtensionGetData(m_impl, ref vector));
		IntPtr size = IntPtr.Zero;
		PDFNetPINVOKE.TRN_VectorGetSize(vector, ref size);
		// The blob is copied element by element for the same reason as the certificate data. An
		// empty blob returns a zero-length array.
		byte[] array = new byte[(uint)(int)size];
		for (int i = 0; (long)i < (long)size; i++)
		{
			IntPtr item = IntPtr.Zero;
			PDFNetPINVOKE.TRN_VectorGetAt(vector, (IntPtr)i, ref item);
			array[i] = (byte)(int)item;
		}
		PDFNetPINVOKE.TRN_VectorDestroyKeepContents(vector);
		return array;
	}
};
}
