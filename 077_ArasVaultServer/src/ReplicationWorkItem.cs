/*
 * Immutable bundle of server URL, database, user, validated token, request XML and headers to
 * forward, carried as one replication work unit.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.OAuth.Model;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Record equality compares InDom by reference, since XmlDocument does not override Equals.
    /// </summary>
    internal sealed record ReplicationWorkItem(Uri InnovatorServerUrl,
                                               string Database,
                                               string UserName,
                                               TokenValidationInfo Token,
                                               XmlDocument InDom,
                                               IReadOnlyList<KeyValuePair<string, string>> PropagationHeaders);
}
