using System;

namespace Aras.Server.Core
{
    /// <summary>The cached definition of one server method.</summary>
    [Serializable]
    public class CacheMethodInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The language of the code, such as "C#" or "VB".</summary>
        public string MethodType { get; set; }
        public string MethodCode { get; set; }
        public string Version { get; set; }
        public string CheckSum { get; set; }
        /// <summary>The id of the identity that may run the method.</summary>
        public string ExecutionAllowedTo { get; set; }
        /// <summary>True when MethodCode names a method class built into the server.</summary>
        public bool IsInternalMethod { get; set; }
        public bool TreatWarningsAsErrors { get; set; }
    }
}
