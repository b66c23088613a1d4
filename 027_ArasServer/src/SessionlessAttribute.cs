/*
 * Marks controllers or actions whose requests skip the optional session branch.
 */
using System;

namespace Aras.Server
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    internal sealed class SessionlessAttribute : Attribute
    {}
}
