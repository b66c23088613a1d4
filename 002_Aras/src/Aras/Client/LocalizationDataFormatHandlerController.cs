/*
 * Returns the JSON that FormatHelper produces for the requested format type and locale, read
 * relative to the content root.
 */
using System;
using System.IO.Abstractions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Aras.Cryptography;
using Microsoft.Net.Http.Headers;
using Aras.Client.MetaDataInfo;

namespace Aras.Client
{
    [ApiController]
    [Route("HttpHandlers/LocalizationDataFormatHandler.ashx")]
    public class LocalizationDataFormatHandlerController : ControllerBase
    {
        private readonly IHostEnvironment _env;

        public LocalizationDataFormatHandlerController(IHostEnvironment env)
        {
            _env = env;
        }

        /// <summary>
        /// Duration 31536000 with NoStore false lets any cache keep the response for one year.
        /// </summary>
        [ResponseCache(NoStore = false, Duration = 31536000 /* seconds in one year */)]
        public IActionResult Index([FromQuery]string type, [FromQuery]string locale)
        {
            AFormatInfo format = FormatHelper.GetFormat(type, locale, _env.ContentRootPath);
            return this.Content(format.ToJson());
        }
    }
}
