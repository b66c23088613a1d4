/*
 * Regenerates secured functions for every item type permission. The full permission set comes from
 * the permission factory and is passed to the item type permission controller. When XProperties
 * are supported, their secured function is rebuilt as well. Database failures on either step come
 * back as one server exception.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

internal class RegenerateSecuredFunctions(
    PermissionsInternal permissions,
    IXProperties xProperties) : IInternalMethod
{
    private readonly IXProperties _xProperties = xProperties;
    private readonly PermissionsInternal _permissions = permissions;

    /// <summary>
    /// Main method of AML that regenerate all secured functions.
    /// </summary>
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        try
        {
            var permissions = GetPermissions();
            _permissions.ItemTypePermissionController.RegenerateSecuredFunctions(permissions);
            // The XProperties rebuild runs only after the controller step succeeds, and only if
            // the feature is supported.
            if (_xProperties.IsXPropertiesSupported)
            {
                _xProperties.RebuildSecuredFunction(null);
            }
        }
        catch (InnovatorDatabaseException exc)
        {
            // Keeps the database exception as the inner exception beneath a general message.
            throw new InnovatorServerException("Error during generate secured functions.", exc);
        }
    }

    private IReadOnlyCollection<IItemTypePermission> GetPermissions()
    {
        return _permissions.ItemTypePermissionFactory.GetAllPermissions();
    }
}
