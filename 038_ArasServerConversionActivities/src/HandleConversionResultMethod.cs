/*
 * Turns the conversion_result property of a ConversionTask request into a ConversionResult. It
 * passes that result, with the loopback URL and the logged-on user's credentials, to the result
 * processor. Any exception from parsing or from the first processing call is wrapped in a
 * ConversionResult and processed again, so the task still receives a result that carries the
 * error.
 */
using System;
using System.Text.Json;
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.Server.Conversion.Exceptions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal class HandleConversionResultMethod : IInternalMethod
    {
        private readonly IHandleConversionResultProcessor _handleConversionResultProcessor;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IServerEnvironment _serverEnvironment;

        public HandleConversionResultMethod(
            IHandleConversionResultProcessor handleConversionResultProcessor,
            ILogonUserInfo logonUserInfo, 
            IServerEnvironment serverEnvironment)
        {
            _handleConversionResultProcessor = handleConversionResultProcessor;
            _logonUserInfo = logonUserInfo;
            _serverEnvironment = serverEnvironment;
        }
        
        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            try
            {
                ConversionResult conversionResult = GetConversionResult(inDom);

                _handleConversionResultProcessor.Process(
                    _serverEnvironment.LoopbackUrl,
                    _logonUserInfo.ArasDataBaseName,
                    _logonUserInfo.ArasUser,
                    _logonUserInfo.ArasUserPassword,
                    conversionResult,
                    inDom);
            }
            catch (Exception ex)
            {
                // Errors raised by this second Process call are not caught and propagate to the
                // caller.
                ConversionResult result = new ConversionResult(ex);

                _handleConversionResultProcessor.Process(
                    _serverEnvironment.LoopbackUrl,
                    _logonUserInfo.ArasDataBaseName,
                    _logonUserInfo.ArasUser, 
                    _logonUserInfo.ArasUserPassword, 
                    result,
                    inDom);
            }
        }
        
        private static ConversionResult GetConversionResult(XmlDocument inDom)
        {
            // The XPath matches the first conversion_result child of any ConversionTask item in
            // the document; if there is none, SelectSingleNode returns null and the next line
            // throws, which the caller's catch turns into an error result.
            XmlNode conversionResult = inDom.SelectSingleNode("//Item[@type=\"ConversionTask\"]/conversion_result");

            // An empty result property yields an error result without any JSON parsing being
            // attempted.
            if (string.IsNullOrEmpty(conversionResult.InnerText))
            {
                return new ConversionResult(new ConversionException("Result property in task not found"));
            }

            ConversionTaskResultContext resultData = JsonSerializer.Deserialize<ConversionTaskResultContext>(conversionResult.InnerText);

            // A non-empty ErrorMessage wins over Result even when both are present, so the task
            // receives an error result.
            if (!string.IsNullOrEmpty(resultData.ErrorMessage))
            {
                return new ConversionResult(new ConversionException(resultData.ErrorMessage));
            }

            return new ConversionResult(resultData.Result);
        }
    }
}
