using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Core.Abstractions.Internal {
    /// <summary>
    /// The AML a vault server applies after storing files (SOAP action "VaultApplyAml").
    /// </summary>
    [SoapAction( "VaultApplyAml" )]
    internal sealed record VaultApplyAML( XmlDocument InDom, XmlDocument OutDom ): IAction;

    /// <summary>
    /// The one Item a vault server applies after storing files (SOAP action "VaultApplyItem").
    /// </summary>
    [SoapAction( "VaultApplyItem" )]
    internal sealed record VaultApplyItem( XmlDocument InDom, XmlDocument OutDom ): IAction;

    /// <summary>
    /// The vault server URL of a vault, transformed for this server.
    /// </summary>
    [SoapAction( "TransformVaultServerURL" )]
    internal sealed record TransformVaultServerURL( XmlDocument InDom, XmlDocument OutDom ): IAction;

    /// <summary>
    /// File events a vault server reports (item action "VaultServerEvent" on File).
    /// </summary>
    [ItemAction( "VaultServerEvent" )]
    internal sealed record VaultServerEvent( XmlDocument InDom, XmlDocument OutDom ): IAction;

    /// <summary>
    /// A vault server's question whether the caller may get the files of the idlist (item action
    /// "VaultServerCheckFilesPermissions" on File).
    /// </summary>
    [ItemAction( "VaultServerCheckFilesPermissions" )]
    internal sealed record VaultServerCheckFilesPermissions( XmlDocument InDom, XmlDocument OutDom ): IAction;
}
