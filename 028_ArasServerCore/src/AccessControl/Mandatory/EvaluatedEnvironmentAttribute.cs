namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// An environment attribute with the value its method gave.
    /// </summary>
    internal sealed class EvaluatedEnvironmentAttribute
    {
        public EvaluatedEnvironmentAttribute(EnvironmentAttributeInfo attribute, object value)
        {
            Attribute = attribute;
            Value = value;
        }

        public EnvironmentAttributeInfo Attribute { get; }

        public object Value { get; }
    }
}
