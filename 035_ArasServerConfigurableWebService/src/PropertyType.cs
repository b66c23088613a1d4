using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices;

/// <summary>
/// Server property types under their AML data_type names.
/// </summary>
internal static class PropertyType
{
    internal const InnovatorDataType foreign = InnovatorDataType.Foreign;
    internal const InnovatorDataType mv_list = InnovatorDataType.MultiValueList;
}
