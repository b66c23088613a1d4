/*
 * Data holder for a method template, the methods grouped under it, and the assembled Content that
 * TypeSciptMethodChecker compiles as a single unit.
 */
using System.Collections.Generic;

namespace Aras.Client.JavaScript
{
    internal class MethodTemplate
    {
        public string Id { get; set; }

        public string Template { get; set; }

        public string Header { get; set; }

        public string ExportStatement { get; set; }

        public List<Method> Methods { get; set; }

        public string Content { get; set; }
    }
}
