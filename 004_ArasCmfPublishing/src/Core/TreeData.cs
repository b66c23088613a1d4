/*
 * Per-node tree display data, holding only an icon value.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class TreeData
    {
        public string icon { get; set; }
    }
}
