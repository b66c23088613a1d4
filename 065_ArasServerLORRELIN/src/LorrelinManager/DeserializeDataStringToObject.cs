/*
 * Turns a JSON string into an object of the runtime type named in the action, using
 * DataContractJsonSerializer.
 */
using Aras.Mediator;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record DeserializeDataStringToObject(string Data, System.Type Type) : IAction<object>;

internal sealed class DeserializeDataStringToObjectHandler : IActionHandler<DeserializeDataStringToObject, object>
{
    public object Invoke(DeserializeDataStringToObject action)
    {
        string data = action.Data;
        var serializer = new DataContractJsonSerializer(action.Type);
        // Every single quote becomes a double quote, so single-quoted JSON parses. Apostrophes
        // inside values are changed too.
        using var memStream = new MemoryStream(Encoding.UTF8.GetBytes(data.Replace("'", "\"")));
        return serializer.ReadObject(memStream);
    }
}
