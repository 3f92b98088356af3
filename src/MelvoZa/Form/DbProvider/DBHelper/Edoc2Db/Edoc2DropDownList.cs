using System;
using System.Linq;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.DbProvider.DBHelper.Edoc2Db
{
    /// <summary>
    /// The binding of an edoc2DropDownList, read from the control's settings (ids compared ignoring case):
    /// "bindtype" ("table", the default, or "view"), "bindformid", "connstringkey", "bindviewname",
    /// "primarykey" and "showfield".
    /// </summary>
    public class Edoc2DropDownList
    {
        public Edoc2DropDownList(ControlInfo control)
        {
            Func<string, string> setting = id => control.Setting.FirstOrDefault(p => string.Equals(p.id, id, StringComparison.OrdinalIgnoreCase))?.value;
            DataSourceType = string.Equals(setting("bindtype"), "view", StringComparison.OrdinalIgnoreCase)
                ? Edoc2DropDownListDataSourceType.View : Edoc2DropDownListDataSourceType.Table;
            BindFormId = setting("bindformid");
            ConnStringKey = setting("connstringkey");
            BindViewName = setting("bindviewname");
            PrimaryKey = setting("primarykey");
            ShowField = setting("showfield");
        }

        public Edoc2DropDownListDataSourceType DataSourceType { get; }

        /// <summary>
        /// Form whose table holds the options (Table).
        /// </summary>
        public string BindFormId { get; }

        public string ConnStringKey { get; }

        public string BindViewName { get; }

        public string PrimaryKey { get; }

        /// <summary>
        /// Display column.
        /// </summary>
        public string ShowField { get; }
    }

    public enum Edoc2DropDownListDataSourceType
    {
        Table,
        View
    }
}
