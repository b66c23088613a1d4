/*
 * Runs one server method under permission and nesting rules, then hands it either to a
 * caller-supplied evaluation action or to a built-in internal method. Two stacks held on the
 * instance carry state across nested calls into the same object. One holds the names of methods
 * currently running through the action; the other marks that a no-permission-check scope is open.
 * ExecuteMethodImplementation pushes onto these stacks on entry and pops in finally blocks, so
 * each call must finish its try/finally for the nesting to stay balanced. A permission check
 * passes when the user holds the method's execution identity or the root identity, and otherwise
 * throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System;

using Aras.IOM;
using Aras.IOME;

using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.MethodTemplates;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
    internal class MethodEvaluatorImpl : IMethodEvaluatorImpl
    {
        private readonly ISecurityPermissions _securityPermissions;
        private readonly IMethodTemplateProvider _methodTemplateProvider;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly IInternalMethodsFactory _internalMethodsFactory;

        /// <summary>
        /// Names of methods whose evaluation action is running. A non-empty stack means the current
        /// call is nested, which the SQL Process exemption below relies on.
        /// </summary>
        private readonly Stack<string> _methodExecutionStack = new Stack<string>();
        /// <summary>
        /// Once a call opens a no-check scope, every nested call also pushes an entry, so the scope
        /// lasts until the outermost no-check call pops its own entry.
        /// </summary>
        private readonly Stack<string> _methodsWithNoCheckPermissionsModeStack = new Stack<string>();

        public MethodEvaluatorImpl(ISecurityPermissions securityPermissions,
            IMethodTemplateProvider methodTemplateProvider,
            IErrorLookup errorLookup,
            IServerEnvironment serverEnvironment,
            IInternalMethodsFactory internalMethodsFactory)
        {
            _securityPermissions = securityPermissions;
            _methodTemplateProvider = methodTemplateProvider;
            _errorLookup = errorLookup;
            _serverEnvironment = serverEnvironment;
            _internalMethodsFactory = internalMethodsFactory;
        }

        /// <summary>
        /// Order matters here: the no-check scope is registered before the permission decision. A
        /// call with CheckPermissionsMode.None therefore skips its own check as well as the checks
        /// of every method it calls.
        /// </summary>
        public void ExecuteMethodImplementation(CacheMethodInfo meth, XmlDocument inDom, XmlDocument outDom, object eventData, CheckPermissionsMode permissionsMode, Action doEvalAction)
        {
            try
            {
                AddMethodWithNoCheckPermissionsModeIfNeeded(meth, permissionsMode);

                if (IsPermissionCheckRequired())
                {
                    // After ApplyUpdate Lock/Unlock, AfterSyncAdd, AfterSyncUpdate methods are nested from SQL Process method, so we should skip
                    // permission check for SQL Process if there is at least one nested method. 
                    // For example, after execution ApplyUpdate method ApplyUpdateHandler process openning and locked the item. This process invokes
                    // SQL Process to get the appropriate item, lock method invokes from SQL process/item, not from ApplyUpdateHandler.
                    if (!string.Equals("SQL Process", meth.Name, StringComparison.Ordinal)
                        || _methodExecutionStack.Count <= 0)
                    {
                        this.CheckPermissions4MethodExecution(meth);
                    }
                }

                Soap.MakeBordersImplementation(outDom);

                var methodType = meth.MethodType;

                // Only types that have a support node in the method configuration go through
                // doEvalAction. Internal methods and unsupported types are handled below without
                // touching the execution stack or the identity snapshot.
                if (this._methodTemplateProvider.MethodTypeSupported(methodType))
                {
                    // Snapshot of the current identities, copied with ToList so later changes to
                    // the live list don't alter it. It stays null when security permissions are
                    // not defined.
                    IList<string> identitiesList = null;
                    if (this._securityPermissions.IsDefined)
                    {
                        identitiesList = this._securityPermissions.CurrentUserIdentitiesList.ToList();
                    }

                    _methodExecutionStack.Push(meth.Name);
                    try
                    {
                        doEvalAction.Invoke();
                    }
                    catch (InnovatorDatabaseException idbEx)
                    {
                        IExceptionNormalizer exceptionNormalizer = new ExceptionNormalizer();
                        // If the normalizer gives no replacement, the bare throw rethrows the
                        // original database exception with its stack trace intact; otherwise the
                        // normalized exception is thrown in its place.
                        if (!exceptionNormalizer.TryGetValidException(idbEx, out var validEx))
                        {
                            throw;
                        }

                        throw validEx;
                    }
                    finally
                    {
                        // Runs on success and failure alike. This keeps the execution stack
                        // balanced and puts back the identity snapshot taken before the method
                        // ran, replacing any identity changes made meanwhile.
                        _methodExecutionStack.Pop();
                        if (_securityPermissions.IsDefined)
                        {
                            _securityPermissions.SetIdentitiesList(identitiesList);
                        }
                    }
                }
                else if (meth.IsInternalMethod)
                {
                    // Internal methods are resolved by treating MethodCode as a type name and are
                    // run directly on the request and response documents.
                    this._internalMethodsFactory.GetMethodByTypeName(meth.MethodCode).Main(inDom, outDom, eventData);
                }
                else
                {
                    // An unsupported type is reported as a fault written into outDom rather than
                    // thrown, so the caller gets a normal response that carries the error.
                    var errDetail = _errorLookup.Lookup("ExecuteMethodByCacheXML_methodTypeNotSupported", methodType, meth.Name);
                    Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errDetail);
                }
            }
            finally
            {
                // Pops one entry whenever any is present. Because nested calls push while a scope
                // is open, each call that pushed removes exactly its own entry, and a call that
                // didn't push finds the stack empty again.
                RemoveMethodWithNoCheckPermissionsMode();
            }
        }

        private bool IsPermissionCheckRequired()
        {
            // True only outside any no-check scope.
            return _methodsWithNoCheckPermissionsModeStack.Count == 0;
        }

        private void AddMethodWithNoCheckPermissionsModeIfNeeded(CacheMethodInfo meth, CheckPermissionsMode permissionsMode)
        {
            // Pushes when this call starts a no-check scope or runs inside one. Example: an outer
            // call with None pushes (count 1); a nested call with any mode pushes (count 2); each
            // pops on exit, so the count returns to 0.
            if (permissionsMode == CheckPermissionsMode.None || _methodsWithNoCheckPermissionsModeStack.Count > 0)
            {
                _methodsWithNoCheckPermissionsModeStack.Push(meth.Name);
            }
        }

        private void RemoveMethodWithNoCheckPermissionsMode()
        {
            if (_methodsWithNoCheckPermissionsModeStack.Count > 0)
            {
                _methodsWithNoCheckPermissionsModeStack.Pop();
            }
        }

        /// <summary>
        /// Passes if the user's identity list contains the method's ExecutionAllowedTo identity, or
        /// if the user holds the root identity. Otherwise it throws a general server fault naming
        /// the method.
        /// </summary>
        private void CheckPermissions4MethodExecution(CacheMethodInfo method)
        {
            // Checks whether the user belongs to the "execution allowed to" group
            if (this._securityPermissions.IdentityListHasId(new[] { method.ExecutionAllowedTo }))
            {
                return;
            }

            // Checks whether the user has an admin permissions
            if (this._securityPermissions.UserHasRootIdentity())
            {
                return;
            }

            throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, "Insufficient permissions for method execution [" + method.Name + "].");
        }
    }
}
