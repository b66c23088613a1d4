namespace Aras.Installation.ChangeGUID
{
    /// <summary>
    /// Modes for MsiView.Modify, passed to MsiViewModify as their integer value, so each equals the
    /// Windows Installer MSIMODIFY code of the same name.
    /// </summary>
    internal enum MsiModify
    {
        /// <summary>
        /// MSIMODIFY_UPDATE: writes back the changed non-key fields of a record taken by Fetch.
        /// </summary>
        Update = 2
    }
}
