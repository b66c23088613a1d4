/*
 * Builds, for each server method event kind, a compiled delegate that calls FNCMethod on the
 * method instance held in a MethodExecutionContext. The switch picks the interface the instance
 * must implement and, for every kind but None, the event-args type. The private builder then
 * assembles an expression tree that casts the instance, reads the connection, input DOM, optional
 * event data and output DOM from the context, and passes them to FNCMethod. Each request builds
 * and compiles a new delegate, because this class keeps no cache.
 */
using System;
using System.Linq.Expressions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
    internal class MethodExecutionFactory : IMethodExecutionFactory
    {
        /// <summary>
        /// Each EventSpecificData value maps to exactly one interface and, except None, to
        /// one event-args type. An enum value with no case here throws ArgumentOutOfRangeException
        /// only when it is first requested.
        /// </summary>
        public Action<MethodExecutionContext> GetMethodExecutionLambda(EventSpecificData eventSpecificData)
        {
            // Each interface named here must declare FNCMethod with the parameter order the
            // builder assumes. Otherwise building the lambda fails at run time the first time that
            // event kind is requested.
            switch (eventSpecificData)
            {
                case EventSpecificData.None:
                    return GetMethodExecutionLambda<IInnovatorServerMethod>();
                case EventSpecificData.SuccessfulLogin:
                    return GetMethodExecutionLambda<IOnSuccessfulLoginInnovatorServerMethod, SuccessfulLoginEventArgs>();
                case EventSpecificData.FailedLogin:
                    return GetMethodExecutionLambda<IOnFailedLoginInnovatorServerMethod, FailedLoginEventArgs>();
                case EventSpecificData.Logout:
                    return GetMethodExecutionLambda<IOnLogoutInnovatorServerMethod, LogoutEventArgs>();
                case EventSpecificData.OnAfterMainTransactionSuccess:
                    return GetMethodExecutionLambda<IOnAfterMainTransactionSuccessServerMethod, OnAfterMainTransactionSuccessEventArgs>();
                case EventSpecificData.OnAfterVersion:
                    return GetMethodExecutionLambda<IOnAfterVersionServerMethod, AfterVersionEventArgs>();
                case EventSpecificData.OnActivate:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnActivateServerMethod, Aras.Workflow.OnActivateEventArgs>();
                case EventSpecificData.OnAssign:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnAssignServerMethod, Aras.Workflow.OnAssignEventArgs>();
                case EventSpecificData.OnClose:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnCloseServerMethod, Aras.Workflow.OnCloseEventArgs>();
                case EventSpecificData.OnDelegate:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnDelegateServerMethod, Aras.Workflow.OnDelegateEventArgs>();
                case EventSpecificData.OnDue:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnDueServerMethod, Aras.Workflow.OnDueEventArgs>();
                case EventSpecificData.OnEscalate:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnEscalateServerMethod, Aras.Workflow.OnEscalateEventArgs>();
                case EventSpecificData.OnRefuse:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnRefuseServerMethod, Aras.Workflow.OnRefuseEventArgs>();
                case EventSpecificData.OnRemind:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnRemindServerMethod, Aras.Workflow.OnRemindEventArgs>();
                case EventSpecificData.OnVote:
                    return GetMethodExecutionLambda<Aras.Workflow.IOnVoteServerMethod, Aras.Workflow.OnVoteEventArgs>();
                case EventSpecificData.OnGet:
                    return GetMethodExecutionLambda<IOnGetServerMethod, OnGetEventArgs>();
                case EventSpecificData.OnAfterAdd:
                    return GetMethodExecutionLambda<IOnAfterAddServerMethod, OnAfterAddEventArgs>();
                case EventSpecificData.OnBeforeUpdate:
                    return GetMethodExecutionLambda<IOnBeforeUpdateServerMethod, OnBeforeUpdateEventArgs>();
                case EventSpecificData.OnAfterUpdate:
                    return GetMethodExecutionLambda<IOnAfterUpdateServerMethod, OnAfterUpdateEventArgs>();
                case EventSpecificData.OnAfterCopy:
                    return GetMethodExecutionLambda<IOnAfterCopyServerMethod, OnAfterCopyEventArgs>();
                case EventSpecificData.OnBeforeDelete:
                    return GetMethodExecutionLambda<IOnBeforeDeleteServerMethod, OnBeforeDeleteEventArgs>();
                case EventSpecificData.OnAfterDelete:
                    return GetMethodExecutionLambda<IOnAfterDeleteServerMethod, OnAfterDeleteEventArgs>();
                case EventSpecificData.OnDelete:
                    return GetMethodExecutionLambda<IOnDeleteServerMethod, OnDeleteEventArgs>();
                case EventSpecificData.OnUpdate:
                    return GetMethodExecutionLambda<IOnUpdateServerMethod, OnUpdateEventArgs>();
                case EventSpecificData.OnBeforePromote:
                    return GetMethodExecutionLambda<IOnBeforePromoteServerMethod, OnBeforePromoteEventArgs>();
                case EventSpecificData.OnPromote:
                    return GetMethodExecutionLambda<IOnPromoteServerMethod, OnPromoteEventArgs>();
                case EventSpecificData.OnAfterPromote:
                    return GetMethodExecutionLambda<IOnAfterPromoteServerMethod, OnAfterPromoteEventArgs>();
                case EventSpecificData.OnAfterResetLifecycle:
                    return GetMethodExecutionLambda<IOnAfterResetLifecycleServerMethod, OnAfterResetLifecycleEventArgs>();
                case EventSpecificData.OnAdd:
                    return GetMethodExecutionLambda<IOnAddServerMethod, OnAddEventArgs>();
                case EventSpecificData.OnAfterSyncAdd:
                    return GetMethodExecutionLambda<IOnAfterSyncAddServerMethod, OnAfterSyncAddEventArgs>();
                case EventSpecificData.OnBeforeSyncUpdate:
                    return GetMethodExecutionLambda<IOnBeforeSyncUpdateServerMethod, OnBeforeSyncUpdateEventArgs>();
                case EventSpecificData.OnAfterSyncUpdate:
                    return GetMethodExecutionLambda<IOnAfterSyncUpdateServerMethod, OnAfterSyncUpdateEventArgs>();
                case EventSpecificData.OnBeforeSyncPurge:
                    return GetMethodExecutionLambda<IOnBeforeSyncPurgeServerMethod, OnBeforeSyncPurgeEventArgs>();
                case EventSpecificData.OnAfterSyncPurge:
                    return GetMethodExecutionLambda<IOnAfterSyncPurgeServerMethod, OnAfterSyncPurgeEventArgs>();
                case EventSpecificData.OnLock:
                    return GetMethodExecutionLambda<IOnLockServerMethod, OnLockEventArgs>();
                case EventSpecificData.OnUnlock:
                    return GetMethodExecutionLambda<IOnUnlockServerMethod, OnUnlockEventArgs>();
                // This is reached only for values without a case, including numeric casts of
                // undefined enum values.
                default: throw new ArgumentOutOfRangeException(nameof(eventSpecificData));
            }
        }

        /// <summary>
        /// Passes both types to the builder, which produces a four-argument call with the event
        /// data cast to TEventData.
        /// </summary>
        private static Action<MethodExecutionContext> GetMethodExecutionLambda<TInterface, TEventData>()
            => GetMethodExecutionLambda(typeof(TInterface), typeof(TEventData));

        /// <summary>
        /// This is used only for None. There is no event-args type, so the builder produces the
        /// three-argument call.
        /// </summary>
        private static Action<MethodExecutionContext> GetMethodExecutionLambda<TInterface>()
            => GetMethodExecutionLambda(typeof(TInterface), null);

        private static Action<MethodExecutionContext> GetMethodExecutionLambda(Type interfaceType,
            Type? eventDataType = null)
        {
            // This is the lambda's only parameter. Every other value is read from its properties
            // when the delegate runs, so one compiled delegate serves any context.
            var executionContextParam = Expression.Parameter(typeof(MethodExecutionContext), "executionContext");

            var methodProperty = Expression.Property(executionContextParam, nameof(MethodExecutionContext.MethodInstance));
            var eventDataProperty = Expression.Property(executionContextParam, nameof(MethodExecutionContext.EventData));
            var inDomProperty = Expression.Property(executionContextParam, nameof(MethodExecutionContext.InDom));
            var outDomProperty = Expression.Property(executionContextParam, nameof(MethodExecutionContext.OutDom));
            var serverConnectionProperty = Expression.Property(executionContextParam, nameof(MethodExecutionContext.ServerConnection));

            // Convert becomes a cast, so an instance that does not implement the interface throws
            // InvalidCastException when the delegate runs, not when it is built.
            var methodInstanceExpression = Expression.Convert(methodProperty, interfaceType);

            // Type.GetMethod on an interface does not search base interfaces, so each interface
            // must declare FNCMethod itself. A missing method gives null and makes Expression.Call
            // throw, and more than one overload throws AmbiguousMatchException.
            var fncMethodInfo = interfaceType.GetMethod(nameof(IInnovatorServerMethod.FNCMethod));

            // The argument order must match FNCMethod: connection, input DOM, event data when
            // present, then output DOM. EventData is cast to the args type, so event data of the
            // wrong type fails with InvalidCastException when the delegate runs.
            var methodCallParams = eventDataType != null ?
                new Expression[]
                {
                    serverConnectionProperty,
                    inDomProperty,
                    Expression.Convert(eventDataProperty, eventDataType),
                    outDomProperty,
                } :
                new Expression[]
                {
                    serverConnectionProperty,
                    inDomProperty,
                    outDomProperty,
                };

            // Expression.Call checks the argument count and types against FNCMethod and throws
            // ArgumentException here if they differ. For OnGet the result is executionContext =>
            // ((IOnGetServerMethod)executionContext.MethodInstance).FNCMethod(executionContext.ServerConnection,
            // executionContext.InDom, (OnGetEventArgs)executionContext.EventData,
            // executionContext.OutDom).
            var methodCallExpression = Expression.Call(methodInstanceExpression, fncMethodInfo, methodCallParams);

            // Compile generates code for the tree on every call. A caller that needs the delegate
            // repeatedly has to keep it, since each new request repeats this work.
            return Expression.Lambda<Action<MethodExecutionContext>>(methodCallExpression, executionContextParam).Compile();
        }
    }
}
