using System;

namespace Aras.Mediator;

/// <summary>
/// Marks a class as an action handler, optionally naming the action it handles. A marker only:
/// handlers are found by their handler interfaces whether or not they carry it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ActionHandlerAttribute : Attribute
{
    public Type ActionType { get; }

    public ActionHandlerAttribute()
    {
    }

    public ActionHandlerAttribute(Type actionType)
    {
        ActionType = actionType;
    }
}
