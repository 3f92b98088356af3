/*
 * Reads data source rows: those of one form group, and an existence test by id.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    public interface IDatabaseSourceDao : IBaseServiceDao<DatabaseSourceTable, DatabaseSourceData>
    {
        List<DatabaseSourceData> GetDataSourceList(string eFormGroupGuid);

        bool IsExtis(string id);
    }

    public class DatabaseSourceDao : BaseServiceDao<DatabaseSourceTable, DatabaseSourceData>, IDatabaseSourceDao
    {
        public List<DatabaseSourceData> GetDataSourceList(string eFormGroupGuid)
        {
            // Exact GroupId match, in no set order.
            return Query("`GroupId` = @eFormGroupGuid", new { eFormGroupGuid });
        }

        public bool IsExtis(string id)
        {
            // True when a row with this id exists; the whole row is read to tell.
            return GetById(id) != null;
        }
    }
}
