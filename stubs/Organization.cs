// Stand-in for the platform's organisation services: the interfaces and one in-memory directory read from org.json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MelvoZa.Common.Helpers;
using MelvoZa.Dto.Org;
using MelvoZa.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvoZa.Api.Services.Organization
{
    public interface IUserService
    {
        UserBasicInfo GetUserBasicInfoById(string userId);

        UserBasicInfo GetUserBasicInfoByIdentityId(int identityId);

        UserInfo GetUserByAccount(string account);

        UserInfo GetUserById(string userId);

        UserInfo GetUserByIdentityId(int identityId, bool loadDetails);

        IList<UserInfo> GetUsersInGroup(string groupId);
    }

    public interface IGroupService
    {
        GroupInfo GetGroupByCode(string code);

        bool IsUserInUserGroup(string userId, string groupId, bool includeChildren);

        bool IsUserInUserGroup(int userIdentityId, int groupIdentityId, bool includeChildren);
    }

    public interface IPositionService
    {
        bool IsUserInPosition(string userId, string positionId, bool includeChildren);

        bool IsUserInPosition(int userIdentityId, int positionIdentityId, bool includeChildren);
    }

    public interface IDepartmentService
    {
        bool IsUserInDepartment(string userId, string departmentId, bool includeChildren);

        bool IsUserInDepartment(int userIdentityId, int departmentIdentityId, bool includeChildren);
    }

    public interface IAuthenticationService
    {
        UserInfo GetAuthenticatedUser(string token);

        string SignIn(AuthenticationInfo credential, AuthenticationClientInfo client);
    }

    /// <summary>
    /// In-memory organisation directory over org.json (next to the Stubs assembly): users, departments,
    /// positions, user groups, the function menu, and sign-in tokens.
    /// </summary>
    public class OrgDirectory : IUserService, IGroupService, IPositionService, IDepartmentService, IAuthenticationService, IFunctionService
    {
        private readonly OrgData _data = OrgData.Load();
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();

        public UserBasicInfo GetUserBasicInfoById(string userId)
        {
            return TransExpV2<UserInfo, UserBasicInfo>.Trans(FindUser(u => u.ID == userId));
        }

        public UserBasicInfo GetUserBasicInfoByIdentityId(int identityId)
        {
            return TransExpV2<UserInfo, UserBasicInfo>.Trans(FindUser(u => u.IdentityId == identityId));
        }

        public UserInfo GetUserByAccount(string account)
        {
            return TransExpV2<UserInfo, UserInfo>.Trans(FindUser(u => string.Equals(u.Account, account, StringComparison.OrdinalIgnoreCase)));
        }

        public UserInfo GetUserById(string userId)
        {
            return TransExpV2<UserInfo, UserInfo>.Trans(FindUser(u => u.ID == userId));
        }

        public UserInfo GetUserByIdentityId(int identityId, bool loadDetails)
        {
            return TransExpV2<UserInfo, UserInfo>.Trans(FindUser(u => u.IdentityId == identityId));
        }

        public IList<UserInfo> GetUsersInGroup(string groupId)
        {
            var group = _data.Groups.FirstOrDefault(g => g.Id == groupId);
            return _data.Users.Where(u => group != null && group.Users.Contains(u.ID)).Select(TransExpV2<UserInfo, UserInfo>.Trans).ToList();
        }

        public GroupInfo GetGroupByCode(string code)
        {
            var group = _data.Groups.FirstOrDefault(g => g.Code == code);
            return group == null ? null : new GroupInfo { ID = group.Id };
        }

        public bool IsUserInUserGroup(string userId, string groupId, bool includeChildren)
        {
            return IsMember(_data.Groups, userId, g => g.Id == groupId, includeChildren);
        }

        public bool IsUserInUserGroup(int userIdentityId, int groupIdentityId, bool includeChildren)
        {
            return IsMember(_data.Groups, UserId(userIdentityId), g => g.IdentityId == groupIdentityId, includeChildren);
        }

        public bool IsUserInPosition(string userId, string positionId, bool includeChildren)
        {
            return IsMember(_data.Positions, userId, p => p.Id == positionId, includeChildren);
        }

        public bool IsUserInPosition(int userIdentityId, int positionIdentityId, bool includeChildren)
        {
            return IsMember(_data.Positions, UserId(userIdentityId), p => p.IdentityId == positionIdentityId, includeChildren);
        }

        public bool IsUserInDepartment(string userId, string departmentId, bool includeChildren)
        {
            return IsMember(_data.Departments, userId, d => d.Id == departmentId, includeChildren);
        }

        public bool IsUserInDepartment(int userIdentityId, int departmentIdentityId, bool includeChildren)
        {
            return IsMember(_data.Departments, UserId(userIdentityId), d => d.IdentityId == departmentIdentityId, includeChildren);
        }

        /// <summary>
        /// The user owning the token, or null for an unknown token.
        /// </summary>
        public UserInfo GetAuthenticatedUser(string token)
        {
            string userId;
            return token != null && _tokens.TryGetValue(token, out userId) ? GetUserById(userId) : null;
        }

        /// <summary>
        /// Signs in on behalf of the account (no password) and returns a new random token.
        /// </summary>
        public string SignIn(AuthenticationInfo credential, AuthenticationClientInfo client)
        {
            var user = GetUserByAccount(credential.Account);
            if (user == null)
            {
                throw new InvalidOperationException("Unknown account: " + credential.Account);
            }

            var token = RandomNumberGenerator.GetHexString(32, true);
            _tokens[token] = user.ID;
            return token;
        }

        /// <summary>
        /// The menu below parentCode ("" = root) for a known user; an unknown user gets an empty list.
        /// </summary>
        public List<FunctionMenuInfo> GetUserFunctions(string userId, string parentCode, bool recursive)
        {
            if (FindUser(u => u.ID == userId) == null)
            {
                return new List<FunctionMenuInfo>();
            }

            return Menu(parentCode ?? "", recursive);
        }

        private List<FunctionMenuInfo> Menu(string parentId, bool recursive)
        {
            return _data.Functions.Where(f => (f.parentId ?? "") == parentId).Select(f =>
            {
                var children = recursive ? Menu(f.id, true) : null;
                return new FunctionMenuInfo
                {
                    id = f.id,
                    name = f.name,
                    isEnabled = f.isEnabled,
                    parentId = f.parentId,
                    children = children != null && children.Count > 0 ? children : null
                };
            }).ToList();
        }

        private UserInfo FindUser(Func<UserInfo, bool> match)
        {
            return _data.Users.FirstOrDefault(match);
        }

        private string UserId(int identityId)
        {
            var user = FindUser(u => u.IdentityId == identityId);
            return user == null ? null : user.ID;
        }

        private static bool IsMember(List<OrgUnit> units, string userId, Func<OrgUnit, bool> match, bool includeChildren)
        {
            return units.Where(match).Any(u => Contains(units, u, userId, includeChildren));
        }

        private static bool Contains(List<OrgUnit> units, OrgUnit unit, string userId, bool includeChildren)
        {
            return unit.Users.Contains(userId)
                || includeChildren && units.Any(c => c.ParentId == unit.Id && Contains(units, c, userId, true));
        }
    }

    /// <summary>
    /// A department, position or user group.
    /// </summary>
    internal class OrgUnit
    {
        public string Id { get; set; }

        public int IdentityId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public List<string> Users { get; set; } = new List<string>();
    }

    internal class OrgGrant
    {
        public string UserId { get; set; }

        public string ObjectType { get; set; }

        public string ObjectId { get; set; }

        public long Value { get; set; }
    }

    /// <summary>
    /// The content of org.json.
    /// </summary>
    internal class OrgData
    {
        public List<UserInfo> Users { get; set; } = new List<UserInfo>();

        public List<OrgUnit> Departments { get; set; } = new List<OrgUnit>();

        public List<OrgUnit> Positions { get; set; } = new List<OrgUnit>();

        public List<OrgUnit> Groups { get; set; } = new List<OrgUnit>();

        public List<FunctionMenuInfo> Functions { get; set; } = new List<FunctionMenuInfo>();

        public List<OrgGrant> Grants { get; set; } = new List<OrgGrant>();

        /// <summary>
        /// Reads org.json from the folder of this assembly; each user's main department and position
        /// are the first that list the user.
        /// </summary>
        public static OrgData Load()
        {
            var folder = Path.GetDirectoryName(typeof(OrgData).Assembly.Location);
            var path = Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, "org.json");
            var data = JsonConvert.DeserializeObject<OrgData>(File.ReadAllText(path), new StringEnumConverter());
            foreach (var user in data.Users)
            {
                var department = data.Departments.FirstOrDefault(d => d.Users.Contains(user.ID));
                var position = data.Positions.FirstOrDefault(p => p.Users.Contains(user.ID));
                user.MainDepartmentId = department == null ? null : department.Id;
                user.MainDepartmentName = department == null ? null : department.Name;
                user.MainPositionId = position == null ? null : position.Id;
                user.MainPositionName = position == null ? null : position.Name;
            }

            return data;
        }
    }
}
