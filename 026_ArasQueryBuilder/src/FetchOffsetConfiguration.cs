/*
 * Carries optional fetch and offset counts plus an execution path and a ref id string.
 */
namespace Aras.QueryBuilder
{
    internal class FetchOffsetConfiguration
    {
        public int? Fetch { set; get; }
        public int? Offset { set; get; }
        public string ExecutionPath { set; get; }
        public string RefId { set; get; }
    }
}
