/*
 * Turns an exception into either a SOAP fault XML response, optionally with an action description,
 * or an exception fit to show the user.
 */
using System.Xml;

namespace Aras.Server.Services
{
    internal interface IExceptionTransformService
    {
        XmlDocument TransformExceptionToSoapFaultResponse(
            System.Exception exception,
            string actionDescription = null);

        System.Exception TransformToResponseExceptionForUser(
            System.Exception exception
            );
    }
}
