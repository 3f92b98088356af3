// Stand-in for the platform's service interfaces and its access-control module (MelvoZa.Services, MelvoZa.PermCtrl).
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelvoZa.Api.Services.Organization;
using MelvoZa.Dto.Org;
using MelvoZa.PermCtrl;

namespace MelvoZa.Services
{
    public interface IFunctionService
    {
        List<FunctionMenuInfo> GetUserFunctions(string userId, string parentCode, bool recursive);
    }

    public interface IPermissionService
    {
    }

    public interface IMetadataService
    {
    }

    public interface IEDoc2ExtensionService
    {
    }

    public interface IAccessControlModule
    {
        long CalculatePermission(string userId, ObjectInfo objectInfo);
    }

    /// <summary>
    /// In-memory access control: an explicit grant wins, then the creator gets 60, then the first
    /// non-zero value up the parents, else 0. Grants come from org.json and from Grant.
    /// </summary>
    public class AccessControlModule : IAccessControlModule
    {
        private readonly ConcurrentDictionary<(string, string, string), long> _grants = new ConcurrentDictionary<(string, string, string), long>();

        public AccessControlModule()
        {
            foreach (var grant in OrgData.Load().Grants)
            {
                Grant(grant.UserId, grant.ObjectType, grant.ObjectId, grant.Value);
            }
        }

        public void Grant(string userId, string objectType, string objectId, long value)
        {
            _grants[(userId, objectType, objectId)] = value;
        }

        public long CalculatePermission(string userId, ObjectInfo objectInfo)
        {
            long value;
            if (_grants.TryGetValue((userId, objectInfo.ObjectType, objectInfo.ObjectId), out value))
            {
                return value;
            }

            if (!string.IsNullOrEmpty(objectInfo.CreatorId) && objectInfo.CreatorId == userId)
            {
                return 60;
            }

            foreach (var parent in objectInfo.Parents ?? new List<ObjectInfo>())
            {
                value = CalculatePermission(userId, parent);
                if (value != 0)
                {
                    return value;
                }
            }

            return 0;
        }
    }
}

namespace MelvoZa.PermCtrl
{
    /// <summary>
    /// An object whose permission is asked for, with its parents for inherited settings.
    /// </summary>
    public class ObjectInfo
    {
        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string CreatorId { get; set; }

        public List<ObjectInfo> Parents { get; set; }
    }
}
