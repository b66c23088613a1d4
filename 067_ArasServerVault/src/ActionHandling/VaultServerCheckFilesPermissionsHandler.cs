using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault.ActionHandling {
    /// <summary>
    /// Mediator handler answering a vault server whether the caller may get the files it asks for:
    /// no fault when the caller may get every file of the idlist, the insufficient permissions fault
    /// otherwise (which the vault server answers as not found).
    /// </summary>
    internal sealed class VaultServerCheckFilesPermissionsHandler: IActionHandler<VaultServerCheckFilesPermissions> {
        private readonly IPermissions _permissions;
        private readonly ICacheItemType _cacheItemType;

        public VaultServerCheckFilesPermissionsHandler( IPermissions permissions, ICacheItemType cacheItemType ) {
            _permissions = permissions;
            _cacheItemType = cacheItemType;
        }

        public void Invoke( VaultServerCheckFilesPermissions action ) {
            string[] ids = action.InDom.DocumentElement.GetAttribute( "idlist" ).Split( ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
            _permissions.CheckPermissions( _cacheItemType.GetItemType( CriteriaType.Name, "File" ), ids, PermissionType.Get );
            // An empty Result: the vault reads only whether it is a fault.
            action.OutDom.MakeBordersImplementation();
        }
    }
}
