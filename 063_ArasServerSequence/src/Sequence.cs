/*
 * Serves a GetNextSequence request by finding a sequence and writing its next value into the
 * response document. The sequence is picked by the request item's id attribute or, if that is
 * empty, by its name element, which is looked up in the Sequence table. Every failure stops early
 * and writes a general server fault into the response. Both the request and the response are
 * handled as XmlDocument instances that the caller supplies.
 */
namespace Aras.Server.Sequence
{
    using System.Xml;

    using Core;
    using Core.Abstractions.Internal;

    internal class Sequence : ISequence
    {
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;

        public Sequence(IDatabase database, IErrorLookup errorLookup)
        {
            _database = database;
            _errorLookup = errorLookup;
        }

        public void GetNextSequence(XmlDocument itemDom, XmlDocument responseDom)
        {
            var database = _database.InnDatabase;
            var requestItem = Soap.GetNotNullRequestItem(itemDom, _errorLookup);

            var id = requestItem.GetAttribute("id");
            var name = BaseXml.GetNodeElement(requestItem, "name");
            string nextValue;
            IInnovatorDataSet results;

            // If both are empty there is nothing to look up, so this returns a fault before any
            // database access.
            if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(name))
            {
                var error = _errorLookup.Lookup("GetNextSequence_NoNameNoID");
                Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, error);
                return;
            }

            // When the id attribute is set, it wins and the name is ignored, even if both are
            // given.
            if (string.IsNullOrEmpty(id))
            {
                var sql = "SELECT [ID] FROM " + _database.InnDatabase.GetTableName("Sequence") + " WHERE [NAME]=@name";

                var parameters = new InnovatorDBCommandParameterCollection();
                parameters.Add("@name", InnovatorDataType.String, name);

                results = database.ExecuteSelectCommand(sql, parameters);
                // Eof right after the select means that no row has this name.
                if (results.Eof)
                {
                    var error = _errorLookup.Lookup("GetNextSequence_SequenceNotFound", name);
                    Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, error);
                    return;
                }

                // If several rows share the name, only the current row's ID is used.
                id = results.GetValue<string>("id");
            }

            // An empty result here is reported as a corrupted sequence, not as a missing one.
            nextValue = database.GetNextSequenceValue("id", id);
            if (string.IsNullOrEmpty(nextValue))
            {
                var error = _errorLookup.Lookup("GetNextSequence_SequenceCorrupted");
                Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, error);
                return;
            }

            // On success the response holds only the new value, as the text of the node that this
            // helper returns.
            Soap.MakeBordersImplementation(responseDom).InnerText = nextValue;
        }
    }
}
