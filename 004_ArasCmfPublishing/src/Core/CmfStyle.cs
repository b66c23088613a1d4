/*
 * Carries one set of visual formatting values as raw strings, attached to headers, column groups,
 * property contents and table cells.
 */
namespace Aras.Cmf.Publishing.Core
{
    public class CmfStyle
    {
        public string backgroundColor { get; set; }
        public string textColor { get; set; }
        public string fontFamily { get; set; }
        public string fontStyle { get; set; }
        public string fontSize { get; set; }
        public string fontWeight { get; set; }
        public string textDecoration { get; set; }
        public string textAlign { get; set; }
        /// <summary>
        /// QmsUtils.GetCmfStyleFromAmlNode does not read a border value, so this stays null there.
        /// </summary>
        public string borderColor { get; set; }
    }
}
