/*
 * Holds instance data and a body and renders them as a [secured] table-valued SQL function that
 * declares six fixed parameters.
 */
using System.Globalization;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl
{
    internal class SecuredFunction
    {
        /// <summary>
        /// The text starts at FUNCTION with no CREATE or ALTER verb. The body is placed inside
        /// RETURN ( ... ) after a tab.
        /// </summary>
        private const string SecuredFunctionTemplate =
            "FUNCTION [secured].{0}\r\n(\r\n\t@type VARCHAR(32),\r\n\t@identity_list VARCHAR(MAX),\r\n\t@identity_list_id CHAR(32),\r\n\t@cur_user_id CHAR(32),\r\n\t@perms_having_can_get NVARCHAR(MAX),\r\n\t@env_attrs XML\r\n)\r\nRETURNS TABLE\r\nAS\r\nRETURN\r\n(\r\n\t{1}\r\n)";
        public SecuredFunction(string instanceData, string functionBody)
        {
            InstanceData = instanceData;
            FunctionBody = functionBody;
        }

        public string InstanceData { get; }
        public string FunctionBody { get; }

        /// <summary>
        /// The instance data goes through GetSafeDbObjectName to form the function name. The body
        /// is inserted as given.
        /// </summary>
        public string ToSql()
        {
            return string.Format(CultureInfo.InvariantCulture, SecuredFunctionTemplate,
                SqlQueryHelper.GetSafeDbObjectName(InstanceData), FunctionBody);
        }
    }
}
