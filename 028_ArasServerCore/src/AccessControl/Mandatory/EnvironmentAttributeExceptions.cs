using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>A mandatory access policy that cannot be applied where it was put.</summary>
    internal sealed class MacPolicyException : InnovatorServerException
    {
        public MacPolicyException(string message) : base(message)
        {
        }
    }

    /// <summary>An environment attribute method set no value, or one of another type than the attribute's.</summary>
    internal sealed class InvalidEnvironmentAttributeTypeException : InnovatorServerException
    {
        public InvalidEnvironmentAttributeTypeException() : base("The environment attribute method did not set a value of the attribute's type.")
        {
        }
    }

    /// <summary>The evaluation of an environment attribute failed; the failure is the inner exception.</summary>
    internal sealed class EnvironmentAttributeEvaluationException : InnovatorServerException
    {
        public EnvironmentAttributeEvaluationException(string message, string attributeName, Exception innerException)
            : base(message, innerException)
        {
            AttributeName = attributeName;
        }

        public string AttributeName { get; }
    }
}
