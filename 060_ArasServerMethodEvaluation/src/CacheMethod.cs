/*
 * Reads current Method rows into the server cache under a key of column and value, so lookups by
 * id and by name are separate entries. Each entry is a CachedMethod whose dependencies are the
 * Method item type and the method's own id. The class's CacheDependency attribute points
 * registration at CachedMethod.GetItemTypeDependencies for its region. A loaded method records
 * whether it is an internal method, along with its version and a checksum of its code.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Aras.Server.Core;
using Aras.Server.MethodEvaluation.MethodTemplates;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// Method items read from the database into the server cache, by id or by name; a change to
    /// the Method item type or to the method drops the entry.
    /// </summary>
    [CacheDependency(CacheSegmentType.Generic, typeof(CachedMethod), nameof(CachedMethod.GetItemTypeDependencies))]
    internal class CacheMethod : ICacheMethod
    {
        private readonly IBaseCache _baseCache;
        private readonly IDatabase _database;
        private readonly IMethodTemplateProvider _methodTemplateProvider;
        private readonly IInternalMethodMap _internalMethodMap;

        public CacheMethod(IBaseCache baseCache, IDatabase database, IMethodTemplateProvider methodTemplateProvider, IInternalMethodMap internalMethodMap)
        {
            _baseCache = baseCache;
            _database = database;
            _methodTemplateProvider = methodTemplateProvider;
            _internalMethodMap = internalMethodMap;
        }

        /// <summary>
        /// Null when no current method has the name.
        /// </summary>
        public string GetMethodIdByName(string method_name) => Get("name", method_name)?.Info.Id;

        public CacheMethodInfo GetMethodInfo(string methodId) => Get("id", methodId)?.Info;

        private CachedMethod Get(string column, string value)
        {
            // Null or empty input returns null without touching the cache or the database.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The key holds the column as well as the value, so a name that looks like an id
            // cannot collide with an id entry.
            return _baseCache.CacheDriverNotNull(new ArrayList { "Method", column, value }, key => Load(column, value));
        }

        private CachedMethod Load(string column, string value)
        {
            var database = _database.InnDatabase;
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@value", InnovatorDataType.String, value);
            using var rs = database.ExecuteSelectCommand(
                "SELECT [id],[name],[method_type],[method_code],[execution_allowed_to],[generation] FROM " +
                database.GetTableName("Method") + " WHERE " + database.QuoteName(column) + "=@value AND [is_current]='1'", parameters);
            if (rs.Eof)
            {
                // No matching row returns null.
                return null;
            }

            // A missing method_code becomes empty, so the length test, whitespace scan and hash
            // below never see null.
            var code = rs.GetValue("method_code", string.Empty);
            var methodType = rs.GetValue<string>("method_type");
            return new CachedMethod(new CacheMethodInfo
            {
                Id = rs.GetValue<string>("id"),
                Name = rs.GetValue<string>("name"),
                MethodType = methodType,
                MethodCode = code,
                // A method of a type the method config does not compile whose code is one name
                // ("Namespace.Class,Assembly") of a method class of the server.
                IsInternalMethod = !_methodTemplateProvider.MethodTypeSupported(methodType) && code.Length > 0 && !code.Any(char.IsWhiteSpace)
                    && _internalMethodMap.GetMethodType(code) != null,
                ExecutionAllowedTo = rs.GetValue<string>("execution_allowed_to"),
                Version = Convert.ToString(rs["generation", string.Empty], System.Globalization.CultureInfo.InvariantCulture),
                CheckSum = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))),
            });
        }

        internal sealed class CachedMethod : ICacheable
        {
            public CachedMethod(CacheMethodInfo info) => Info = info;

            public CacheMethodInfo Info { get; }

            public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Method"], "Method");

            /// <summary>
            /// The dependency list carries the literal "Method" as well as the id, matching the
            /// region's name.
            /// </summary>
            public string[] GetGuidsItemDependsOn() => ["Method", Info.Id];
        }
    }
}
