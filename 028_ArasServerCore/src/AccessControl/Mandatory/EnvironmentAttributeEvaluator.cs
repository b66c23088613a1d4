/*
 * Computes a value for each environment attribute. The server method named by the attribute's
 * GetValueMethodId is compiled, and the resulting type is created with the server connection and a
 * new call context. That method then fills an EnvironmentAttribute whose .NET type comes from the
 * attribute's data type. All attributes in one Execute call share one execution context. A value
 * whose runtime type is not exactly the expected string, int or bool is rejected. Any failure for
 * an attribute is rethrown as an evaluation exception naming that attribute, which ends the whole
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// Provides functionality to execute server IOM C# code associated with the Environment Attributes.
    /// </summary>
    internal sealed class EnvironmentAttributeEvaluator : IEnvironmentAttributeEvaluator
    {
        private readonly IServerMethodTypeCompiler _methodTypeCompiler;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly ILifetimeScope _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Aras.Server.Core.AccessControl.Mandatory.EnvironmentAttributeEvaluator"/> class.
        /// </summary>
        /// <param name="methodTypeCompiler">An instance of <see cref="IServerMethodTypeCompiler"/> that creates <see cref="Type"/> from the EnvironmentAttributes.</param>
        /// <param name="errorLookup">An instance of <see cref="IErrorLookup"/> that used for localization.</param>
        /// <param name="serverConnection">An instance of <see cref="IServerConnection"/> that is the Innovator server connection class.</param>
        public EnvironmentAttributeEvaluator(
            IServerMethodTypeCompiler methodTypeCompiler,
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            ILifetimeScope serviceProvider)
        {
            _methodTypeCompiler = methodTypeCompiler;
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Evaluate the specified environment attributes.
        /// </summary>
        /// <returns>The evaluated environment attributes.</returns>
        /// <param name="attributes">Attributes.</param>
        public IReadOnlyCollection<EvaluatedEnvironmentAttribute> Execute(
            IEnumerable<EnvironmentAttributeInfo> attributes)
        {
            // One context is shared by all attributes in this call, so methods run earlier can
            // leave data in it for methods run later.
            var executionContext = new EnvironmentAttributeExecutionContext();

            // ToList runs the attributes at once and in input order; the first failure propagates,
            // and no partial list is returned.
            return attributes
                .Select(a => EvaluateGetMethod(a, executionContext))
                .ToList();
        }

        private EvaluatedEnvironmentAttribute EvaluateGetMethod(
            EnvironmentAttributeInfo environmentAttribute,
            EnvironmentAttributeExecutionContext executionContext)
        {
            try
            {
                // The compiled type must have a constructor taking the server connection and the
                // call context, and it must implement IEnvironmentAttributeMethod; otherwise the
                // activation or the cast throws and is wrapped below.
                var methodType = _methodTypeCompiler.DoCompile(environmentAttribute.GetValueMethodId);

                // The call context is disposed when this block ends, on success or on exception.
                using (var callContext = new CallContext(_serviceProvider))
                {
                    var methodInstance = (IEnvironmentAttributeMethod)Activator.CreateInstance(
                        methodType,
                        _serverConnection,
                        callContext);
                    var attribute = new EnvironmentAttribute(
                        environmentAttribute.Name,
                        GetDotNetType(environmentAttribute));

                    methodInstance.Execute(attribute, executionContext);

                    // For example, an Integer attribute whose method sets a long, a string or
                    // nothing is rejected.
                    if (!HasValidValue(attribute))
                    {
                        throw new InvalidEnvironmentAttributeTypeException();
                    }

                    return new EvaluatedEnvironmentAttribute(environmentAttribute, attribute.Value);
                }
            }
            catch (Exception ex)
            {
                // All exceptions are caught here, including the type mismatch above and an
                // unsupported data type, and they are rethrown with the localized message, the
                // attribute name and the original as the inner exception.
                throw new EnvironmentAttributeEvaluationException(
                    _errorLookup.Lookup("mp_ErrorDuringEvaluationEnvironmentAttribute"),
                    environmentAttribute?.Name,
                    ex);
            }
        }

        private static Type GetDotNetType(EnvironmentAttributeInfo environmentAttribute)
        {
            Type type;

            // Only these three Innovator data types are supported; any other type throws
            // ArgumentOutOfRangeException before the method runs.
            switch (environmentAttribute.Type)
            {
                case InnovatorDataType.String:
                    type = typeof(string);
                    break;
                case InnovatorDataType.Integer:
                    type = typeof(int);
                    break;
                case InnovatorDataType.Boolean:
                    type = typeof(bool);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(environmentAttribute));
            }

            return type;
        }

        private static bool HasValidValue(EnvironmentAttribute environmentAttribute)
        {
            // Requires an exact type match: a null value gives a null type and fails the check,
            // and a value of a derived type would fail as well.
            return environmentAttribute.Value?.GetType() == environmentAttribute.DotNetType;
        }
    }
}
