/*
 * Resolves an extend-SQL-execute DAO through ServiceHelper when constructed and exposes it as a
 * property whose setter is private.
 */
using System.Data.SqlClient;
using MelvoZa.Form.Data;
using Newtonsoft.Json.Linq;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    public  class ExtendSqlExecuteService : IExtendSqlExecuteService
    {
        public  IExtendSqlExecuteDao ExtendSqlExecuteDao { get; private set; }

        public ExtendSqlExecuteService()
        {
            this.ExtendSqlExecuteDao = Helper.ServiceHelper.Service<ExtendSqlExecuteDao>();
        }
      }
}
