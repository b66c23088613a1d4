using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// An item type's class structure: nested class elements under one root class that stands for
	/// the item type itself. A class is named by its path of names below the root, such as "A/B".
	/// </summary>
	[Serializable]
	public class ClassStructure
	{
		private readonly Dictionary<string, ClassStructureItem> _byPath = new(StringComparer.Ordinal);

		public ClassStructure(string xml)
		{
			Xml = xml;
			Root = new ClassStructureItem(string.Empty, string.Empty, null);
			_byPath[string.Empty] = Root;
			Items.Add(Root);
			if (string.IsNullOrEmpty(xml))
				return;
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			Add(doc.DocumentElement, Root);
		}

		/// <summary>The class structure XML as the item type stores it; null for none.</summary>
		public string Xml { get; }

		public ClassStructureItem Root { get; }

		/// <summary>Every class, the root first.</summary>
		public List<ClassStructureItem> Items { get; } = new List<ClassStructureItem>();

		public static implicit operator ClassStructure(string xml) => new ClassStructure(xml);

		/// <summary>The class at the path; the root for an empty path, null for an unknown one.</summary>
		public ClassStructureItem Item(string path) => _byPath.GetValueOrDefault(path ?? string.Empty);

		/// <summary>True when a is b or one of b's ancestors.</summary>
		public bool LtOrEq(ClassStructureItem a, ClassStructureItem b)
		{
			for (var item = b; item != null; item = item.ParentStructureItem)
			{
				if (ReferenceEquals(item, a))
					return true;
			}

			return false;
		}

		public override string ToString() => Xml;

		private void Add(XmlElement element, ClassStructureItem parent)
		{
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is not XmlElement child || child.LocalName != "class")
					continue;
				string name = child.GetAttribute("name");
				string path = parent.Path.Length == 0 ? name : parent.Path + "/" + name;
				var item = new ClassStructureItem(name, path, parent);
				_byPath.TryAdd(path, item);
				Items.Add(item);
				Add(child, item);
			}
		}
	}

	[Serializable]
	public class ClassStructureItem
	{
		public ClassStructureItem(string name, string path, ClassStructureItem parent)
		{
			Name = name;
			Path = path;
			ParentStructureItem = parent;
		}

		public string Name { get; }

		public string Path { get; }

		public ClassStructureItem ParentStructureItem { get; }
	}
}
