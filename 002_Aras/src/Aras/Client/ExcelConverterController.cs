/*
 * Takes worksheets from a JSON body and has JsonToExcelConverter write them into an in-memory
 * stream. It returns that stream as an .xlsx download, and NoStore keeps caches from storing the
 * response.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Aras.Client.ExcelConverter.Models;
using System.IO;

namespace Aras.Client
{
    [ApiController]
    [Route("ExcelConverter")]
    public class ExcelConverterController : ControllerBase
    {
        [HttpPost]
        [ResponseCache(NoStore = true)]
        public IActionResult Index([FromBody]IEnumerable<Worksheet> worksheets)
        {
            var stream = new MemoryStream();
            var converter = new ExcelConverter.JsonToExcelConverter(worksheets, stream);
            converter.Convert();
            // File takes ownership of the stream and disposes it once the response body has been
            // written.
            return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
    }

}
