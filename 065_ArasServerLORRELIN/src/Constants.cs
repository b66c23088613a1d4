namespace Aras.Server.LORRELIN;

/// <summary>Literals the notification handlers compare and join with.</summary>
internal static class Constants
{
    /// <summary>How a set boolean column reads.</summary>
    public const string One = "1";

    public const string Space = " ";
}
