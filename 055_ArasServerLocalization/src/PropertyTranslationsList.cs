using System.Collections.Generic;
using System.Text;
using Aras.Server.Core;

namespace Aras.Server.Localization;

/// <summary>
/// The texts of one multilingual property (such as "label") of each Property of an item type,
/// by language code.
/// </summary>
internal class PropertyTranslationsList : List<PropertyTranslations>
{
}

internal class PropertyTranslations
{
    public string PropertyId { get; set; }

    public string PropertyName { get; set; }

    public Dictionary<string, string> Translations { get; } = new();
}

internal static class PropertyTranslationsListCreator
{
    /// <summary>
    /// Reads the Property rows of the item type; with setDefaultValues an empty translation takes
    /// the text of the property's own column.
    /// </summary>
    internal static PropertyTranslationsList Create(string mlPropName, string sourceItemTypeId, bool setDefaultValues,
        ICacheI18NHelper cacheI18NHelper, IDatabase database, I18NHelper i18NHelper)
    {
        var db = database.InnDatabase;
        var columns = new Dictionary<string, string>();
        var sql = new StringBuilder("SELECT [id], [name], ").Append(db.QuoteName(mlPropName));
        foreach (var language in cacheI18NHelper.GetLanguagesList())
        {
            var column = i18NHelper.GetRealColumnNmByLangCode(mlPropName, language.Code);
            columns[language.Code] = column;
            if (column != mlPropName) sql.Append(", ").Append(db.QuoteName(column));
        }
        sql.Append(" FROM ").Append(db.GetTableName("Property")).Append(" WHERE [source_id]=@source_id");

        var result = new PropertyTranslationsList();
        using var rows = db.ExecuteSelectCommand(sql.ToString(),
            new InnovatorDBCommandParameterCollection { { "@source_id", InnovatorDataType.String, sourceItemTypeId } });
        for (; !rows.Eof; rows.MoveNext())
        {
            var item = new PropertyTranslations { PropertyId = rows.GetValue<string>("id"), PropertyName = rows.GetValue<string>("name") };
            foreach (var column in columns)
            {
                var text = rows.GetValue<string>(column.Value);
                item.Translations[column.Key] = string.IsNullOrEmpty(text) && setDefaultValues ? rows.GetValue<string>(mlPropName) : text;
            }
            result.Add(item);
        }
        return result;
    }
}
