/*
 * Holds the organization services (users, role groups, roles, departments, login checks,
 * functions, permissions, metadata and an extension service) as static settable properties, so
 * other code reaches them through one shared place. Nothing here creates them: each stays null
 * until something assigns it, and the last assignment is what every caller in the process sees.
 */
using MelvoZa.Api.Services.Organization;
using MelvoZa.Services;

namespace MelvoZa.Form.Common
{
    /// <summary>
    /// 组织服务管理类
    /// </summary>
    public static class OrgServiceManager
    {
        /// <summary>
        /// The static constructor is empty and sets no defaults, so a property must be assigned
        /// before anything reads it.
        /// </summary>
        static OrgServiceManager()
        {
        }

        /// <summary>
        /// 用户
        /// </summary>
        public static IUserService UserService { get; set; }

        /// <summary>
        /// 角色组
        /// </summary>
        public static IGroupService GroupService { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public static IPositionService PositionService { get; set; }

        /// <summary>
        /// 部门
        /// </summary>
        public static IDepartmentService DepartmentService { get; set; }

        /// <summary>
        /// 登录验证服务
        /// </summary>
        public static IAuthenticationService AuthenticationService { get; set; }

        /// <summary>
        /// 功能
        /// </summary>
        public static IFunctionService FunctionService { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public static IPermissionService PermissionService { get; set; }

        /// <summary>
        /// 元数据
        /// </summary>
        public static IMetadataService MetadataService { get; set; }

        /// <summary>
        /// EDoc2扩展
        /// </summary>
        public static IEDoc2ExtensionService EDoc2ExtensionService { get; set; }
    }
}
