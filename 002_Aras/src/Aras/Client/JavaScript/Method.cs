/*
 * Data holder for one method: its name, its source, its template id and its wrapped text.
 */
namespace Aras.Client.JavaScript
{
    class Method
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string TemplateId { get; set; }

        public string WrappedContent { get; set; }
    }
}
