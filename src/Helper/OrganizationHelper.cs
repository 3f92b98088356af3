/*
 * Decides whether a user falls within a list of assigned members, and gets a sign-in token for an
 * account. ValidateUserInAssignMembers resolves the user to both a string ID and a numeric
 * identity. It then checks an All entry, then direct user entries, and finally department, user
 * group and position entries through the organization services. GetToken signs in with the account
 * alone and turns any failure into an empty string.
 */
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvoZa.Form.Core.Helper
{
    public class OrganizationHelper
    {
        #region 方法
        /// <summary>
        /// A null or empty list returns false, but only after the user lookup has already run. The
        /// checks go from cheapest to costliest: an All entry, then a user entry matching either ID
        /// form, then one organization query per remaining entry.
        /// </summary>
        public static bool ValidateUserInAssignMembers(List<MemberInfo> members, string userId = null)
        {
            bool isAssignMember = false;
            int userIdentityId = 0;
            // With no userId given, the signed-in user is used for both the string ID and the
            // numeric identity; otherwise the identity is that of the given user.
            if (string.IsNullOrEmpty(userId))
            {
                userId = Utility.CurrentUser.ID;
                userIdentityId = Utility.CurrentUser.IdentityId;
            }
            else
            {
                var user = OrgServiceManager.UserService.GetUserById(userId);
                // An unknown user gets identity 0, so a user entry whose MemberId is "0" would
                // match, and the numeric membership checks run with 0.
                userIdentityId = user == null ? 0 : user.IdentityId;
            }
            if (members == null || members.Count == 0)
            {
                return isAssignMember;
            }

            if (members.Any(x => x.MemberType == MemberType.All))
            {
                isAssignMember = true;
            }
            else if (members.Any(x => x.MemberType == MemberType.User && (x.MemberId == userId || x.MemberId == userIdentityId.ToString())))
            {
                //只存在用户分配且存在登录用户直接返回true
                //若部门、岗位、组内存在则进一步验证
                isAssignMember = true;
            }
            else
            {
                #region 判断用户是否在指定人员范围内
                // Only department, user group and position entries reach this loop; any other type
                // leaves the result false.
                foreach (var m in members.Where(x => x.MemberType != MemberType.User && x.MemberType != MemberType.All).ToList())
                {
                    if (m.MemberType == MemberType.Department)
                    {
                        //用户在指定的部门内
                        if (m.MemberId.Length >= 32)
                        {
                            isAssignMember = OrgServiceManager.DepartmentService.IsUserInDepartment(userId, m.MemberId, true);
                        }
                        else
                        {
                            isAssignMember = OrgServiceManager.DepartmentService.IsUserInDepartment(userIdentityId, Common.DataConvert.ConvertToInt(m.MemberId), true);
                        }
                    }
                    else if (m.MemberType == MemberType.UserGroup)
                    {
                        //用户在指定的用户组内
                        if (m.MemberId.Length >= 32)
                        {
                            isAssignMember = OrgServiceManager.GroupService.IsUserInUserGroup(userId, m.MemberId, true);
                        }
                        else
                        {
                            isAssignMember = OrgServiceManager.GroupService.IsUserInUserGroup(userIdentityId, Common.DataConvert.ConvertToInt(m.MemberId), true);
                        }
                    }
                    else if (m.MemberType == MemberType.Position)
                    {
                        //用户在指定的岗位内
                        if (m.MemberId.Length >= 32)
                        {
                            isAssignMember = OrgServiceManager.PositionService.IsUserInPosition(userId, m.MemberId, true);
                        }
                        else
                        {
                            isAssignMember = OrgServiceManager.PositionService.IsUserInPosition(userIdentityId, Common.DataConvert.ConvertToInt(m.MemberId), true);
                        }
                    }
                    // Each branch overwrites the result, so stopping at the first true keeps a
                    // later non-matching entry from undoing it.
                    if (isAssignMember) break;
                }
                #endregion
            }
            return isAssignMember;
        }

        /// <summary>
        /// Signs in with only the account set and a new random client ID on each call, taking the
        /// IP from Utility.UserHostAddress.
        /// </summary>
        public static string GetToken(string userAccount)
        {
            try
            {
                var credential = new AuthenticationInfo();
                credential.Account = userAccount;
                var client = new AuthenticationClientInfo();
                client.IP = Utility.UserHostAddress;
                client.ClientType = AuthenticationClientType.Browser;
                client.ID = Guid.NewGuid().ToString();
                return OrgServiceManager.AuthenticationService.SignIn(credential, client);
            }
            catch (Exception e)
            {
                // Any exception is logged with its message and stack trace and returned as an
                // empty string, so callers must test for empty rather than catch.
                LogManager.Error("模拟登录失败:", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
                return string.Empty;
            }
        }
        #endregion
    }
}
