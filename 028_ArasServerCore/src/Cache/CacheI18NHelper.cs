using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// The database's languages, read from its Language items once a request: not through the
    /// server cache, whose keys take the session's language, which is found among these.
    /// </summary>
    internal class CacheI18NHelper : ICacheI18NHelper
    {
        private readonly IDatabase _database;
        private IList<LanguageInfo> _languages;

        public CacheI18NHelper(IDatabase database)
        {
            _database = database;
        }

        public IList<LanguageInfo> GetLanguagesList()
        {
            if (_languages == null)
            {
                var database = _database.InnDatabase;
                using var rows = database.ExecuteSelectCommand("SELECT [CODE],[SUFFIX] FROM " + database.GetTableName("Language") + " ORDER BY [CODE]");
                _languages = rows.Enumerate().Select(r => new LanguageInfo(r.GetValue<string>("CODE"), r.GetValue<string>("SUFFIX") ?? string.Empty)).ToList();
            }

            return _languages;
        }
    }
}
