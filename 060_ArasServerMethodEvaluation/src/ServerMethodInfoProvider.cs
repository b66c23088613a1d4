/*
 * Derives the naming and interface data needed to compile a server method into its own assembly.
 * GetAssemblyInfo checks the method type and builds namespace, class and type names from the
 * method's name, version and checksum. It also builds an assembly name that includes an id from
 * the guid module, and uses GetMethodInterface to choose the interface and event-args class for
 * the event. The result is a ServerMethodAssemblyInfo carrying the method code unchanged, which
 * the source code builder then fills from a template.
 */
using System;
using System.Text.RegularExpressions;

using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.MethodTypes;

using EventSpecificData = Aras.Server.Core.Abstractions.Internal.EventSpecificData;

namespace Aras.Server.MethodEvaluation
{
    internal class ServerMethodInfoProvider : IServerMethodInfoProvider
    {
        /// <summary>
        /// Every generated method uses this entry-point name; it ends up in the template's
        /// $(fncname) placeholder.
        /// </summary>
        internal const string DefaultMethodName = "FNCMethod";

        private readonly IDatabase _database;
        private readonly IGuidModule _guid;

        public ServerMethodInfoProvider(IDatabase database,
            IGuidModule guid)
        {
            _database = database;
            _guid = guid;
        }

        /// <inheritdoc/>
        public ServerMethodAssemblyInfo GetAssemblyInfo(CacheMethodInfo method, EventSpecificData eventSpecificData)
        {
            // Only C# and Visual Basic types pass; anything else stops here with
            // NotSupportedException before any names are built.
            if (!CompilableServerMethodTypeParser.TryParse(method.MethodType, out var methodType))
            {
                throw new NotSupportedException("Method type not supported: " + method.MethodType);
            }

            string methodCode = method.MethodCode;

            // Each non-word character (anything other than a letter, digit or underscore) becomes
            // an underscore. Example: name My Method-1, version 3 and checksum a.b give
            // My_Method_1, then My_Method_1_3_a_b. The namespace is then PKG_My_Method_1_3_a_b and
            // the class CLS_My_Method_1_3_a_b.
            string methodNameIndexed = Regex.Replace(method.Name, "[^\\w]", "_");
            string packageFriendlyName = Regex.Replace(FormattableString.Invariant($"{methodNameIndexed}_{method.Version}_{method.CheckSum}"), "[^\\w]", "_");
            string packageName = FormattableString.Invariant($"PKG_{packageFriendlyName}");
            string className = FormattableString.Invariant($"CLS_{packageFriendlyName}");
            // Full type name is namespace and class joined with a dot, e.g.
            // PKG_My_Method_1_3_a_b.CLS_My_Method_1_3_a_b.
            string typeName = packageName + '.' + className;

            // Combines the executing assembly's version, the database id, the sanitized method
            // name and an id requested from the guid module on each call, separated by dots.
            string assemblyFriendlyName = FormattableString.Invariant($"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}.{_database.Id}.{methodNameIndexed}.{_guid.NewId()}");

            // Compares against the enum's zero value; any other event value marks the method as
            // receiving event data.
            var hasEventSpecificData = eventSpecificData != 0;

            // Throws ArgumentOutOfRangeException for an event value not listed in the switch, so
            // an unmapped event fails before the assembly info is created.
            var (interfaceName, eventDataClassName) = GetMethodInterface(eventSpecificData);
            // The entry-point name is fixed rather than taken from the method, so every generated
            // class exposes the same method name.
            string methodName = DefaultMethodName;

            // MethodId keeps the original, unsanitized method name, while namespace, class and
            // type names use the sanitized form.
            return new ServerMethodAssemblyInfo
            {
                AssemblyName = assemblyFriendlyName,
                ClassName = className,
                MethodId = method.Name,
                MethodName = methodName,
                NamespaceName = packageName,
                TypeName = typeName,
                MethodType = methodType,
                EventDataClassName = eventDataClassName,
                InterfaceName = interfaceName,
                MethodCode = methodCode,
                HasEventSpecificData = hasEventSpecificData,
            };
        }

        /// <summary>
        /// Maps each event to the interface the generated class implements and to its event-args
        /// class name. These fill the $(interfacename) and $(EventDataClass) placeholders in the
        /// template. Workflow events use types from the Aras.Workflow namespace, and the other
        /// cases use Aras.Server.Core.
        /// </summary>
        internal static (string InterfaceName, string EventDataClassName) GetMethodInterface(EventSpecificData eventSpecificData)
        {
            switch (eventSpecificData)
            {
                // None is the only case that returns an empty event-args name, which leaves
                // $(EventDataClass) empty in the generated source.
                case EventSpecificData.None:
                    return ("Aras.Server.Core.IInnovatorServerMethod", string.Empty);
                case EventSpecificData.SuccessfulLogin:
                    return ("Aras.Server.Core.IOnSuccessfulLoginInnovatorServerMethod", "Aras.Server.Core.SuccessfulLoginEventArgs");
                case EventSpecificData.FailedLogin:
                    return ("Aras.Server.Core.IOnFailedLoginInnovatorServerMethod", "Aras.Server.Core.FailedLoginEventArgs");
                case EventSpecificData.Logout:
                    return ("Aras.Server.Core.IOnLogoutInnovatorServerMethod", "Aras.Server.Core.LogoutEventArgs");
                case EventSpecificData.OnAfterMainTransactionSuccess:
                    return ("Aras.Server.Core.IOnAfterMainTransactionSuccessServerMethod", "Aras.Server.Core.OnAfterMainTransactionSuccessEventArgs");
                case EventSpecificData.OnAfterVersion:
                    return ("Aras.Server.Core.IOnAfterVersionServerMethod", "Aras.Server.Core.AfterVersionEventArgs");
                // Workflow methods
                case EventSpecificData.OnActivate:
                    return ("Aras.Workflow.IOnActivateServerMethod", "Aras.Workflow.OnActivateEventArgs");
                case EventSpecificData.OnAssign:
                    return ("Aras.Workflow.IOnAssignServerMethod", "Aras.Workflow.OnAssignEventArgs");
                case EventSpecificData.OnClose:
                    return ("Aras.Workflow.IOnCloseServerMethod", "Aras.Workflow.OnCloseEventArgs");
                case EventSpecificData.OnDelegate:
                    return ("Aras.Workflow.IOnDelegateServerMethod", "Aras.Workflow.OnDelegateEventArgs");
                case EventSpecificData.OnDue:
                    return ("Aras.Workflow.IOnDueServerMethod", "Aras.Workflow.OnDueEventArgs");
                case EventSpecificData.OnEscalate:
                    return ("Aras.Workflow.IOnEscalateServerMethod", "Aras.Workflow.OnEscalateEventArgs");
                case EventSpecificData.OnRefuse:
                    return ("Aras.Workflow.IOnRefuseServerMethod", "Aras.Workflow.OnRefuseEventArgs");
                case EventSpecificData.OnRemind:
                    return ("Aras.Workflow.IOnRemindServerMethod", "Aras.Workflow.OnRemindEventArgs");
                case EventSpecificData.OnVote:
                    return ("Aras.Workflow.IOnVoteServerMethod", "Aras.Workflow.OnVoteEventArgs");
                // Cases from here on use Aras.Server.Core types again.
                case EventSpecificData.OnGet:
                    return ("Aras.Server.Core.IOnGetServerMethod", "Aras.Server.Core.OnGetEventArgs");
                case EventSpecificData.OnAfterAdd:
                    return ("Aras.Server.Core.IOnAfterAddServerMethod", "Aras.Server.Core.OnAfterAddEventArgs");
                case EventSpecificData.OnAfterCopy:
                    return ("Aras.Server.Core.IOnAfterCopyServerMethod", "Aras.Server.Core.OnAfterCopyEventArgs");
                case EventSpecificData.OnBeforeUpdate:
                    return ("Aras.Server.Core.IOnBeforeUpdateServerMethod", "Aras.Server.Core.OnBeforeUpdateEventArgs");
                case EventSpecificData.OnAfterUpdate:
                    return ("Aras.Server.Core.IOnAfterUpdateServerMethod", "Aras.Server.Core.OnAfterUpdateEventArgs");
                case EventSpecificData.OnBeforeDelete:
                    return ("Aras.Server.Core.IOnBeforeDeleteServerMethod", "Aras.Server.Core.OnBeforeDeleteEventArgs");
                case EventSpecificData.OnAfterDelete:
                    return ("Aras.Server.Core.IOnAfterDeleteServerMethod", "Aras.Server.Core.OnAfterDeleteEventArgs");
                case EventSpecificData.OnDelete:
                    return ("Aras.Server.Core.IOnDeleteServerMethod", "Aras.Server.Core.OnDeleteEventArgs");
                case EventSpecificData.OnUpdate:
                    return ("Aras.Server.Core.IOnUpdateServerMethod", "Aras.Server.Core.OnUpdateEventArgs");
                case EventSpecificData.OnBeforePromote:
                    return ("Aras.Server.Core.IOnBeforePromoteServerMethod", "Aras.Server.Core.OnBeforePromoteEventArgs");
                case EventSpecificData.OnPromote:
                    return ("Aras.Server.Core.IOnPromoteServerMethod", "Aras.Server.Core.OnPromoteEventArgs");
                case EventSpecificData.OnAfterPromote:
                    return ("Aras.Server.Core.IOnAfterPromoteServerMethod", "Aras.Server.Core.OnAfterPromoteEventArgs");
                case EventSpecificData.OnAfterResetLifecycle:
                    return ("Aras.Server.Core.IOnAfterResetLifecycleServerMethod", "Aras.Server.Core.OnAfterResetLifecycleEventArgs");
                case EventSpecificData.OnAdd:
                    return ("Aras.Server.Core.IOnAddServerMethod", "Aras.Server.Core.OnAddEventArgs");
                case EventSpecificData.OnAfterSyncAdd:
                    return ("Aras.Server.Core.IOnAfterSyncAddServerMethod", "Aras.Server.Core.OnAfterSyncAddEventArgs");
                case EventSpecificData.OnBeforeSyncUpdate:
                    return ("Aras.Server.Core.IOnBeforeSyncUpdateServerMethod", "Aras.Server.Core.OnBeforeSyncUpdateEventArgs");
                case EventSpecificData.OnAfterSyncUpdate:
                    return ("Aras.Server.Core.IOnAfterSyncUpdateServerMethod", "Aras.Server.Core.OnAfterSyncUpdateEventArgs");
                case EventSpecificData.OnBeforeSyncPurge:
                    return ("Aras.Server.Core.IOnBeforeSyncPurgeServerMethod", "Aras.Server.Core.OnBeforeSyncPurgeEventArgs");
                case EventSpecificData.OnAfterSyncPurge:
                    return ("Aras.Server.Core.IOnAfterSyncPurgeServerMethod", "Aras.Server.Core.OnAfterSyncPurgeEventArgs");
                case EventSpecificData.OnLock:
                    return ("Aras.Server.Core.IOnLockServerMethod", "Aras.Server.Core.OnLockEventArgs");
                case EventSpecificData.OnUnlock:
                    return ("Aras.Server.Core.IOnUnlockServerMethod", "Aras.Server.Core.OnUnlockEventArgs");
                default:
                    // Any value without its own case lands here.
                    throw new ArgumentOutOfRangeException("eventSpecificData");
            }
        }
    }
}
