/*
 * Tests the user-context helpers against the signed-in account held in Startup's shared state. The
 * As helper signs in a chosen account, or clears the token for null, runs the call, and then
 * always signs admin back in. The tests cover placeholder filling in SQL-like text, membership
 * checks over users, departments, groups and positions, token issuance, and the current-user
 * helpers.
 */
using Example;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Core.Helper;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    /// <summary>
    /// Belonging to the "start" collection means these tests share Startup's static state and xUnit
    /// does not run them in parallel with other tests in that collection.
    /// </summary>
    [Collection("start")]
    public class UserContextTests
    {
        /// <summary>
        /// Produces one entry per id, all of the same type; an empty id still yields an entry.
        /// </summary>
        private static List<MemberInfo> Members(MemberType type, params string[] ids)
        {
            return ids.Select(id => new MemberInfo { MemberType = type, MemberId = id }).ToList();
        }

        /// <summary>
        /// The finally block re-signs admin even when work throws, so the next test always starts
        /// as admin. A null account clears Token, so work runs with nobody signed in.
        /// </summary>
        private static T As<T>(string account, Func<T> work)
        {
            if (account == null) Startup.Token = null; else Startup.SignIn(account);
            try
            {
                return work();
            }
            finally
            {
                Startup.SignIn("admin");
            }
        }

        [Fact]
        public void ConvertVariableFillsTheSignedInUsersValues()
        {
            var lilei = Startup.Directory.GetUserByAccount("lilei");
            const string sql = "u='#userid#' n='#System_Var_LoginUserName#' d='#System_Var_LoginUserDeptID#' a='#SYSTEM_VAR_LOGINUSERACCOUNT#' r='#recordid#'";

            // The record id "o'k" comes back as "o''k", so single quotes in it are doubled; the
            // other placeholders take the signed-in user's values.
            Assert.Equal("u='" + lilei.ID + "' n='Li Lei' d='" + lilei.MainDepartmentId + "' a='lilei' r='o''k'",
                As("lilei", () => FilterHelper.ConvertVariable(sql, "o'k")));
            // With a null record id, #userMainDeptName# resolves to empty text for admin.
            Assert.Equal("u='" + Startup.Directory.GetUserByAccount("admin").ID + "' x='' n='Administrator'",
                As("admin", () => FilterHelper.ConvertVariable("u='#userid#' x='#userMainDeptName#' n='#System_Var_LoginUserName#'", null)));
            // With no token the whole text becomes empty rather than only partly filled.
            Assert.Equal("", As<string>(null, () => FilterHelper.ConvertVariable(sql, "1")));
            Assert.Equal("", FilterHelper.ConvertVariable("", "1"));
        }

        [Fact]
        public void ValidateUserInAssignMembersChecksUsersDepartmentsGroupsAndPositions()
        {
            var lilei = Startup.Directory.GetUserByAccount("lilei").ID;
            // This overload takes the user id explicitly, so it does not depend on who is signed
            // in.
            Func<List<MemberInfo>, bool> isIn = members => OrganizationHelper.ValidateUserInAssignMembers(members, lilei);

            // MemberType.All matches even with an empty id.
            Assert.True(isIn(Members(MemberType.All, "")));
            Assert.True(isIn(Members(MemberType.User, lilei)));
            Assert.True(isIn(Members(MemberType.Department, "fcc21c6b66584ca68237d502693828e9")));
            Assert.True(isIn(Members(MemberType.UserGroup, "2e1d2633063c4987a889a304f65bbf73", "f20d344286ad2bcb08f9f4a26d2bc6d8")));
            Assert.True(isIn(Members(MemberType.Position, "5ae6c062ef04428f806d73a6f350aa03")));
            Assert.True(isIn(Members(MemberType.Position, "202")));
            Assert.False(isIn(Members(MemberType.Position, "2aa771656a1a41f586d6969ac495948f")));
            // The pair of groups above matches only through its second id, because the first one
            // alone fails.
            Assert.False(isIn(Members(MemberType.UserGroup, "2e1d2633063c4987a889a304f65bbf73")));
            Assert.False(isIn(new List<MemberInfo>()));
            // Empty and null lists both give false instead of throwing.
            Assert.False(isIn(null));

            // This overload checks the signed-in user, so each call runs as lilei.
            Assert.True(As("lilei", () => OrganizationHelper.ValidateUserInAssignMembers(Members(MemberType.User, "2"))));
            Assert.True(As("lilei", () => OrganizationHelper.ValidateUserInAssignMembers(Members(MemberType.Department, "101"))));
            Assert.True(As("lilei", () => OrganizationHelper.ValidateUserInAssignMembers(Members(MemberType.UserGroup, "302"))));
            Assert.True(As("lilei", () => OrganizationHelper.ValidateUserInAssignMembers(Members(MemberType.Position, "202"))));
            Assert.False(As("lilei", () => OrganizationHelper.ValidateUserInAssignMembers(Members(MemberType.Position, "201"))));
        }

        [Fact]
        public void GetTokenSignsInOnBehalfOfAnAccount()
        {
            // The issued token authenticates back to the same account; an unknown account gets an
            // empty token.
            Assert.Equal("lilei", Startup.Directory.GetAuthenticatedUser(OrganizationHelper.GetToken("lilei")).Account);
            Assert.Equal("", OrganizationHelper.GetToken(Make.Unique("nobody")));
        }

        [Fact]
        public void MenuAndCurrentUserHelpersFollowTheSignedInUser()
        {
            Assert.True(As("lilei", () => FormHelper.GetInbizMenuList("app")));
            Assert.False(FormHelper.GetInbizMenuList(""));

            Assert.Equal("Li Lei|" + Startup.Directory.GetUserByAccount("lilei").ID,
                As("lilei", () => FormHelper.GetCurrentUserName() + "|" + FormHelper.GetCurrentUserId()));
            // With no token, the name and id fall back to the administrator's values.
            Assert.Equal("Administrator|90eb0c6350ce4284828e633304decc01",
                As<string>(null, () => FormHelper.GetCurrentUserName() + "|" + FormHelper.GetCurrentUserId()));
        }
    }
}
