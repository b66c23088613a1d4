using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml;

namespace Aras.Server.LORRELIN;

/// <summary>What an item gathered from the feeds that deliver it: the feeds and their file selectors.</summary>
[DataContract]
internal sealed class AggregationData
{
    [DataMember]
    public List<FeedListItem> FeedList { get; set; } = new List<FeedListItem>();

    [DataMember]
    public Collection<FileselectorItem> FileSelectors { get; set; } = new Collection<FileselectorItem>();

    [IgnoreDataMember]
    public XmlNode ItemNode { get; set; }
}

[DataContract]
internal sealed class FeedListItem
{
    [DataMember]
    public string FeedId { get; set; }

    [DataMember]
    public string FeedType { get; set; }
}

[DataContract]
internal sealed class FileselectorItem
{
    [DataMember]
    public string FileSelectorId { get; set; }

    [DataMember]
    public string FileSelectorType { get; set; }
}

/// <summary>The item whose file selector picked a file, written onto the file for markup.</summary>
internal sealed class MarkupHolder
{
    public string MarkupHolderId { get; set; }

    public string MarkupHolderConfigId { get; set; }

    public string MarkupHolderKeyedName { get; set; }

    public string MarkupHolderVersion { get; set; }

    public string MarkupHolderItemTypeName { get; set; }

    public string Reference { get; set; }

    public XmlNode FileNode { get; set; }
}
