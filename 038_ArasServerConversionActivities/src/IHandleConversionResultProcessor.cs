/*
 * Declares the step that receives a finished conversion result along with the Innovator server
 * URL, database, user credentials and item data.
 */
using System;
using System.Xml;
using Aras.ConversionFramework.Models;

namespace Aras.Server.Conversion.Activities
{
    internal interface IHandleConversionResultProcessor
    {
        void Process(Uri serverUrl, string database, string userName, string userPassword,
            ConversionResult result, XmlDocument itemData);
    }
}
