/*
 * Answers whether a ConversionTask exists for the given rule, file and file type whose status is
 * still NotStarted, InProgress or Failed. It builds an IOM get query that selects only ids and
 * reports true if at least one match is found.
 */
using System;
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    sealed class IsConversionTaskExistHandler :
        IActionHandler<IsConversionTaskExist, bool>
    {
        private readonly Innovator _innovator;

        public IsConversionTaskExistHandler(IServerConnection serverConnection)
        {
            // One Innovator instance is built per handler from the injected connection and reused
            // for every query.
            _innovator = new Innovator(serverConnection);
        }

        public bool Invoke(IsConversionTaskExist action)
        {
            var ruleId = action.RuleId;
            var fileId = action.FileId;
            var fileType = action.FileType;

            var item = _innovator.newItem(
                "ConversionTask",
                "get"
            );
            item.setProperty("select", "id");
            item.setProperty("rule_id", ruleId);
            item.setProperty("file_id", fileId);
            item.setProperty("file_type", fileType);

            // This produces the text 'NotStarted','InProgress','Failed', a quoted list used by the
            // "in" condition set just below.
            var statusValues = String.Format(
                CultureInfo.InvariantCulture,
                "'{0}','{1}','{2}'",
                    "NotStarted",
                    "InProgress",
                    "Failed"
            );
            item.setProperty("status", statusValues);
            item.setPropertyAttribute(
                "status",
                "condition",
                "in"
            );

            item = item.apply();

            // In IOM a query with no matches also counts as an error. This check must therefore
            // come before isError, or a missing task would throw instead of returning false.
            if (item.isEmpty())
            {
                return false;
            }

            if (item.isError())
            {
                // The exception is built from the result document, so it carries the server's
                // fault.
                throw new InnovatorServerException(item.dom);
            }
            return true;
        }
    }
}
