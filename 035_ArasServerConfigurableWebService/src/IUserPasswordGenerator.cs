/*
 * Declares making a new user password, returned as a string.
 */
using Aras.ConfigurableWebServices;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices;

internal interface IUserPasswordGenerator
{
    string Generate();
}
