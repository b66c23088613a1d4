/*
 * Supplies suppression XML as one string, hiding where the contents are read from.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
	internal interface ISuppressionContentManager
	{
		string ReadSuppressionXmlContents();
	}
}
