using I18NUtils = Aras.I18NUtils;

namespace Aras.Server.Core
{
    /// <summary>
    /// A date property whose condition values are written in the corporate time zone: each is
    /// turned into the UTC date the column holds.
    /// </summary>
    internal class DatePropertyInfoSqlQueryBuilder : PropertyInfoSqlQueryBuilder
    {
        private readonly string _corporateTimeZone;

        public DatePropertyInfoSqlQueryBuilder(PropertyInfo propertyInfo, string corporateTimeZone) : base(propertyInfo)
        {
            _corporateTimeZone = corporateTimeZone;
        }

        protected internal override object ConvertValue(string value)
        {
            return value == null ? null : I18NUtils.DateTimeConverter.ParseFromLocal(_corporateTimeZone, value);
        }
    }
}
