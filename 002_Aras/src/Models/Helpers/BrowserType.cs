/*
 * Codes for detected browser types, with Unknown as zero and the default.
 */
namespace Models.Helpers
{
    public enum BrowserType
    {
        Unknown = 0,
        IE = 1,
        FF = 2,
        CH = 3,
        ED = 4
    }
}
