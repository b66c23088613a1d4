/*
 * Checks ItemObject and Property: defining typed properties, setting and reading values, refusing
 * a second property with the same name, cloning with independent values, and accepting or refusing
 * null depending on nullability.
 */
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.ExceptionTypes;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;
using Xunit;

namespace Backend.Tests.ArasServerCore;

public class ItemObjectTests
{
    [Fact]
    public void DefinedPropertyTakesValueThroughSetValueAndReadsBackTyped()
    {
        var item = new ItemObject();
        item.DefineProperty(new PropertyDefinition<string>("name", false));

        // The untyped Property(name) accepts the value, and the typed Property<string> reads it
        // back.
        item.Property("name").SetValue("MyMethod");

        Assert.Equal("MyMethod", item.Property<string>("name").Value);
        // PropertyNames lists exactly the defined properties.
        Assert.Equal(new[] { "name" }, item.PropertyNames);
    }

    [Fact]
    public void DefiningANameTwiceThrowsAndKeepsTheFirstProperty()
    {
        var item = new ItemObject();
        item.DefineProperty(new PropertyDefinition<string>("id", true)).SetValue("A");

        // Defining the same name again throws and leaves the first property holding "A".
        Assert.Throws<PropertyAlreadyExistsException>(() => item.DefineProperty(new PropertyDefinition<string>("id", true)));
        Assert.Equal("A", item.Property<string>("id").Value);
    }

    [Fact]
    public void CloneOwnsItsPropertyValues()
    {
        var item = new ItemObject(new IPropertyDefinition[] { new PropertyDefinition<string>("keyed_name", true) });
        item.Property<string>("keyed_name").Value = "before";

        var clone = (ItemObject)item.Clone();
        // Changing the original after Clone leaves the clone's value at "before".
        item.Property<string>("keyed_name").Value = "after";

        Assert.Equal("before", clone.Property<string>("keyed_name").Value);
    }

    [Fact]
    public void NullValueIsRefusedOnlyWhenNotNullable()
    {
        // Setting null on a property created as not nullable throws.
        Assert.Throws<PropertyIsNotNullableException>(() => new Property<string>(false, typeof(string)).Value = null);

        var nullable = new Property<string>(true, typeof(string));
        // HasValue is false before any set, and setting null on a nullable property counts as a
        // value.
        Assert.False(nullable.HasValue);
        nullable.Value = null;
        Assert.True(nullable.HasValue);
    }
}
