namespace Aras.Server.DataSynchronizationServices
{
    using Aras.Server.Core;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Class contains methods to help work with inDom for DSS items.
    /// </summary>
    class DssActionHelper
    {
        /// <summary>
        /// Method removes unsupported for DSS actions properties.
        /// </summary>
        /// <param name="inDom">inDom with DSS actions.</param>
        /// <param name="actionName">Action name.</param>
        /// <param name="propertyNames">Names of the properties to remove.</param>
        internal static void RemoveProperties(XmlDocument inDom, string actionName, IEnumerable<string> propertyNames)
        {
            // Only items whose action matches actionName are collected, so items with other
            // actions in the same document keep all their properties. An empty result makes the
            // loop below a no-op.
            List<XmlElement> items = XmlItem.GetItemsWithAction(inDom, actionName);
            foreach (string item in propertyNames)
            {
                XmlItem.RemovePropertyFromItems(items, item);
            }
        }
    }
}
