/*
 * Exposes a StaticDataSourceDao obtained from ServiceHelper when the service is constructed; the
 * class declares no other members.
 */
using MelvoZa.Form.IApi;
using MelvoZa.Form.Data;
using MelvoZa.Form.Core.Helper;

namespace MelvoZa.Form.Core.Service
{
    public class StaticDataSourceService : IStaticDataSourceService
    {
        public IStaticDataSourceDao StaticDataSourceDao { get; private set; }

        public StaticDataSourceService()
        {
            this.StaticDataSourceDao = ServiceHelper.Service<Data.StaticDataSourceDao>();
        }
    }
}
