namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// When a grid widget adds a new row for a bound element not yet resolved; members are named by the values stored in new_row_mode
    /// (none of them is named by the code that reads it).
    /// </summary>
    internal enum NewRowMode
    {
    }
}
