/*
 * Completes a conversion task from its result. It opens its own HTTP connection to the server,
 * logs in, loads the task's user_data, and calls OnConvertCompleted with the result, logging out
 * afterwards even on failure. The request item supplies the task's ID and type, while the user
 * data is read from the stored item rather than from the request.
 */
using System;
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

using Microsoft.Extensions.Logging;

namespace Aras.Server.Conversion.Activities
{
    internal class HandleConversionResultProcessor : IHandleConversionResultProcessor
    {
        private readonly ILogger _logger;
        private readonly IErrorLookup _errorLookup;
        private readonly IUtcHttpServerConnectionFactory _httpServerConnectionFactory;

        public HandleConversionResultProcessor(
            IUtcHttpServerConnectionFactory httpServerConnectionFactory,
            IErrorLookup errorLookup,
            ILogger<HandleConversionResultProcessor> logger)
        {
            _errorLookup = errorLookup;
            _httpServerConnectionFactory = httpServerConnectionFactory;
            _logger = logger;
        }

        public void Process(Uri serverUrl, string database, string userName, string userPassword, ConversionResult result, XmlDocument itemData)
        {
            var itemNode = Soap.GetNotNullRequestItem(itemData, _errorLookup);
            string conversionTaskId = itemNode.GetNotEmptyId(_errorLookup);

            _logger.LogInformation("Conversion task(ID:{TaskID}) result handling started", conversionTaskId);
            
            HttpServerConnection connection;
            
            // With no password the connection impersonates the user through a token provider; with
            // a password it logs in with those credentials.
            if (string.IsNullOrEmpty(userPassword))
            {
                connection = _httpServerConnectionFactory.Create(serverUrl.ToString(),
                    database, userName);
            }
            else
            {
                connection = _httpServerConnectionFactory.CreateByPassword(serverUrl.ToString(),
                    database, userName, userPassword);
            }

            // Login happens before the try block, so a failed login never reaches Logout.
            connection.Login();

            try
            {
                // The private overload reads the request item and ID again from itemData and logs
                // the start again, so "result handling started" is written twice for each task.
                Process(connection, result, itemData);
                _logger.LogInformation("Conversion task(ID:{TaskID}) completed", conversionTaskId);
            }
            finally
            {
                connection.Logout();
            }
        }
        
        private void Process(IServerConnection connection, ConversionResult result, XmlDocument itemData)
        {
            var itemNode = Soap.GetNotNullRequestItem(itemData, _errorLookup);
            string conversionTaskId = itemNode.GetNotEmptyId(_errorLookup);
            
            _logger.LogInformation("Conversion task(ID:{TaskID}) result handling started", conversionTaskId);

            ConversionTask ctask = GetConversionTaskUserData(connection, itemNode);
            
            ctask.OnConvertCompleted(result);

            _logger.LogInformation("Conversion task(ID:{TaskID}) result handling completed", conversionTaskId);
        }

        /// <summary>
        /// Builds a ConversionTask around the request item, then issues a get for the same type and
        /// ID that selects only user_data. It copies UserData from a second ConversionTask wrapping
        /// the response onto the first. The returned task therefore keeps the request's properties
        /// together with the stored user data, and a failed get is logged and thrown as an
        /// ItemErrorException.
        /// </summary>
        private ConversionTask GetConversionTaskUserData(IServerConnection connection, XmlElement itemNode)
        {
            Innovator innovator = IomFactory.CreateInnovator(connection);

            Item item = innovator.newItem();
            // Pointing the item at the request document lets ConversionTask read its ID and Type
            // from the incoming XML.
            item.dom = itemNode.OwnerDocument;
            item.node = itemNode;
            
            ConversionTask ctask = new ConversionTask(_logger)
            {
                Item = item
            };

            string conversionTaskId = ctask.ID;

            Item request = innovator.newItem(ctask.Type, "get");
            request.setID(conversionTaskId);
            request.setAttribute("select", "user_data");

            request = request.apply();

            if (request.isError())
            {
                ItemErrorException ex = new ItemErrorException(request);
                _logger.LogError(ex, "Conversion task(ID:{ConversionTaskId}) error while getting conversion task user data", conversionTaskId);
                throw ex;
            }

            ctask.UserData = new ConversionTask
            {
                Item = request
            }.UserData;

            return ctask;
        }
    }
}
