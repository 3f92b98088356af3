/*
 * Resolves a database-source DAO through ServiceHelper when constructed and exposes it as a
 * property.
 */
using System.Data.SqlClient;
using MelvoZa.Form.Data;
namespace MelvoZa.Form.Core.Service
{
    public class DataBaseSourceService : IDataBaseSourceService
    {
        public IDatabaseSourceDao DataBaseSourceDao { get; private set; }
        public DataBaseSourceService()
        {
            DataBaseSourceDao = Helper.ServiceHelper.Service<DatabaseSourceDao>();
        }
    }
}
