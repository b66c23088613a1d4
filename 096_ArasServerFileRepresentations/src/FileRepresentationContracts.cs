using Aras.IOM;

namespace Aras.Server.FileRepresentations
{
	/// <summary>Who may add file representations.</summary>
	public interface IFileRepresentationPermissions
	{
		bool IsUserMemberOfAnyFileRepresentationIdentity();

		/// <summary>Throws when the user may not add the representation item.</summary>
		void CheckCanAddPermission(Item item);
	}

	/// <summary>The file representations of a File.</summary>
	public interface IFileRepresentation
	{
		FileRepresentationInfo GetFileRepresentationInfo(Item item);

		/// <summary>Throws when the representation is not valid for its File.</summary>
		void ValidateRepresentation(FileRepresentationInfo fileRepresentationInfo);
	}

	/// <summary>File representation types through the server cache.</summary>
	public interface ICacheFileRepresentations
	{
		FileRepresentationTypeInfo GetFileRepresentationTypeInfo(string representationTypeId);
	}

	/// <summary>The extended properties that the characteristics of representation types define.</summary>
	public interface IFileRepresentationXProperties
	{
		/// <summary>Drops the item's extended properties that the representation type does not define.</summary>
		void FilterXProperties(Item item, FileRepresentationTypeInfo fileRepresentationTypeInfo);

		/// <summary>The stored characteristic with that id.</summary>
		CharacteristicInfo GetCharacteristicInfo(string characteristicId);

		/// <summary>The characteristic as the request item holds it.</summary>
		CharacteristicInfo GetCharacteristicInfo(Item item);

		void DefineXProperty(CharacteristicInfo characteristicInfo);

		void UndefineXProperty(CharacteristicInfo characteristicInfo);
	}

	public class FileRepresentationInfo
	{
		public string RepresentationTypeId { get; set; }
	}

	public class FileRepresentationTypeInfo
	{
		public string Id { get; set; }
	}

	public class CharacteristicInfo
	{
		public string Id { get; set; }

		public string XPropertyId { get; set; }
	}
}
