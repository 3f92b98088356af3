using System;
using MelvoZa.Form.DbProvider.APIs;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.DbProvider.DBHelper
{
    /// <summary>
    /// Entry point of the database layer: schema API, fluent context and dialect of a connection-string key.
    /// </summary>
    public static class DbHelper
    {
        public static IDbApi DbApi(string connStringKey)
        {
            return DbApi(ConStringApi.GetConStringInfo(connStringKey));
        }

        public static IDbApi DbApi(ConStringInfo conStringInfo)
        {
            GetDbProvider(conStringInfo);
            return new MySqlDbApi(conStringInfo);
        }

        /// <summary>
        /// A new context for any provider; opens nothing and never throws.
        /// </summary>
        public static IDbContext Context(string connStringKey)
        {
            return new DapperDbContext(ConStringApi.GetConStringInfo(connStringKey));
        }

        public static IDbProvider GetDbProvider(string connStringKey)
        {
            return GetDbProvider(ConStringApi.GetConStringInfo(connStringKey));
        }

        internal static IDbProvider GetDbProvider(ConStringInfo conStringInfo)
        {
            if (conStringInfo.ProviderType != ProviderType.MySql)
            {
                throw new NotSupportedException("Provider type [" + conStringInfo.ProviderType + "] is not supported");
            }
            return MySqlDbProvider.Instance;
        }

        /// <summary>
        /// The column a designer control stores to; Name is "" for controls that store nothing.
        /// </summary>
        public static DataFieldInfo GetControlDataFields(ControlInfo control)
        {
            return new DataFieldInfo { Name = control.FiledName, ControlType = control.ControlType, Type = "string" };
        }
    }
}
