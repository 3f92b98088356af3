/*
 * Resolves an extend-action DAO through ServiceHelper when constructed and exposes it as a
 * read-only property.
 */
using System.Data.SqlClient;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service
{
    public class ExtendActionService : IExtendActionService    {
        public IExtendActionDao ExtendActionDao { get; private set; }
        public  ExtendActionService()
        {
            this.ExtendActionDao =Helper.ServiceHelper.Service<ExtendActionDao>();
        }
    }
}
