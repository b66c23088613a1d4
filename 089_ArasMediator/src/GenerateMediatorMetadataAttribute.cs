namespace Aras.Mediator;

/// <summary>
/// Marks an action handler whose mediator metadata is to be generated at build time. Handlers are
/// found and registered by scanning their assembly either way, so the mark changes nothing at run
/// time.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class GenerateMediatorMetadataAttribute : Attribute
{
}
