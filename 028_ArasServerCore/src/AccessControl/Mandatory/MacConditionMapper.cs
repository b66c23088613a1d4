/*
 * Builds a MacCondition from either an IOM Item or a data set row. Both overloads pass the same
 * five fields in the same order: id, reference id, name, description and condition XML.
 */
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal static class MacConditionMapper
    {
        /// <summary>
        /// Reads lower-case property names through getProperty and takes the id from getID.
        /// </summary>
        public static MacCondition Map(Item macConditionItem)
        {
            return new MacCondition(
                macConditionItem.getID(),
                macConditionItem.getProperty("ref_id"),
                macConditionItem.getProperty("name"),
                macConditionItem.getProperty("description"),
                macConditionItem.getProperty("condition_xml")
                );
        }

        /// <summary>
        /// Reads upper-case column names. Any value that is not a string becomes null through the
        /// as cast.
        /// </summary>
        public static MacCondition Map(IInnovatorDataSet macConditionDataSet)
        {
            return new MacCondition(
                macConditionDataSet["ID"] as string,
                macConditionDataSet["REF_ID"] as string,
                macConditionDataSet["NAME"] as string,
                macConditionDataSet["DESCRIPTION"] as string,
                macConditionDataSet["CONDITION_XML"] as string
                );
        }
    }
}
