// Stand-in for the platform's organisation DTOs (MelvoZa.Dto.Org).
using System.Collections.Generic;

namespace MelvoZa.Dto.Org
{
    public enum UserRole
    {
        Normal = 0,
        Admin = 1,
        Administrator = 1,
        管理员 = 1,
        Manager = 2
    }

    public enum MemberType
    {
        All = 0,
        User = 1,
        Department = 2,
        UserGroup = 3,
        Position = 4
    }

    public enum AuthenticationClientType
    {
        Browser
    }

    public class UserBasicInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public UserRole Role { get; set; }
    }

    /// <summary>
    /// A user with the profile fields the forms engine reads.
    /// </summary>
    public class UserInfo : UserBasicInfo
    {
        public int IdentityId { get; set; }

        public string Account { get; set; }

        public string MainDepartmentId { get; set; }

        public string MainDepartmentName { get; set; }

        public string MainPositionId { get; set; }

        public string MainPositionName { get; set; }
    }

    public class MemberInfo
    {
        public string MemberId { get; set; }

        public MemberType MemberType { get; set; }
    }

    public class GroupInfo
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// A function menu entry; a leaf has children == null.
    /// </summary>
    public class FunctionMenuInfo
    {
        public string id { get; set; }

        public string name { get; set; }

        public bool isEnabled { get; set; }

        public string parentId { get; set; }

        public List<FunctionMenuInfo> children { get; set; }
    }

    public class AuthenticationInfo
    {
        public string Account { get; set; }
    }

    public class AuthenticationClientInfo
    {
        public string IP { get; set; }

        public AuthenticationClientType ClientType { get; set; }

        public string ID { get; set; }
    }
}
