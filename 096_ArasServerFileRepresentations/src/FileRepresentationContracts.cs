using System.Collections.Generic;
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

		/// <summary>The request for the representations the options describe, to be added as a relationship of a File request.</summary>
		Item GetFileRepresentationRequest(FileRepresentationRequestOptions options);
	}

	/// <summary>What a request for file representations asks of the representation, its type and its file.</summary>
	public class FileRepresentationRequestOptions
	{
		/// <summary>Whether the representation is asked for as a criterion of the File request.</summary>
		public bool IsCriteriaRepresentation { get; set; } = true;

		public IDictionary<string, string> RepresentationProperties { get; } = new Dictionary<string, string>();

		public IDictionary<string, string> RepresentationTypeProperties { get; } = new Dictionary<string, string>();

		public IDictionary<string, string> RepresentationFileProperties { get; } = new Dictionary<string, string>();
	}

	/// <summary>Requests of the Files that representations belong to.</summary>
	public static class FileRepresentationUtils
	{
		/// <summary>A get request of the File with that id, its file type as a property item to narrow or read.</summary>
		public static Item CreateFileRequest(Innovator innovator, string fileId)
		{
			var file = innovator.newItem("File", "get");
			file.setID(fileId);
			file.setPropertyItem("file_type", innovator.newItem("FileType", "get"));
			return file;
		}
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
