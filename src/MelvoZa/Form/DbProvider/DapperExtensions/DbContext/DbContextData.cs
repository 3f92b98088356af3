using System.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.Models;

namespace MelvoZa.Form.DbProvider.DapperExtensions.DbContext
{
    /// <summary>
    /// State of a context: its connection string, and the connection and transaction in use.
    /// </summary>
    public class DbContextData
    {
        internal DbContextData(ConStringInfo conStringInfo)
        {
            ConStringInfo = conStringInfo;
        }

        /// <summary>
        /// The dialect; NotSupportedException for a provider other than MySql.
        /// </summary>
        public IDbProvider DbProvider
        {
            get { return DbHelper.GetDbProvider(ConStringInfo); }
        }

        internal ConStringInfo ConStringInfo { get; }
        internal bool UseTransaction { get; set; }
        internal IDbConnection Connection { get; set; }
        internal IDbTransaction Transaction { get; set; }
    }
}
