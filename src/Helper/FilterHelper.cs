/*
 * Fills #placeholder# tokens in a filter SQL string with values of the logged-in user, the current
 * time and an optional record ID. ConvertVariable looks up the current user by identity ID,
 * applies case-insensitive regex replacements chosen by the user's role, and then replaces the
 * record ID. Each user value goes through SqlValue, which doubles quotes for SQL string literals
 * and keeps '$' from being read as Regex.Replace substitution syntax.
 */
using MelvoZa.Form.Common;
using MelvoZa.Package.Log;
using System;
using System.Text.RegularExpressions;

namespace MelvoZa.Form.Core.Helper
{
    public class FilterHelper
    {
        /// <summary>
        /// Returns an empty string when filterSql is empty, there is no current user, or the lookup
        /// finds no user; in the last case the recordid step runs on that empty string. If an
        /// exception is thrown, it is logged and the string as converted up to that point is
        /// returned. Tokens match without regard to case, so #USERID# works the same as #userid#.
        /// </summary>
        public static string ConvertVariable(string filterSql, string recordId)
        {
            string convertStr = "";
            try
            {
                var currentUser = Utility.CurrentUser;
                if (!string.IsNullOrEmpty(filterSql) && currentUser != null)
                {
                    var user = Utility.UserService.GetUserByIdentityId(currentUser.IdentityId, true);
                    if (user != null && !string.IsNullOrEmpty(filterSql))
                    {
                        // #userid# is replaced for every role before the role branch. For example,
                        // an ID of abc'1 appears in the output as abc''1.
                        convertStr = Regex.Replace(filterSql, "#userid#", SqlValue(Convert.ToString(user.ID)), RegexOptions.IgnoreCase);
                        // Admins and managers get department and post placeholders replaced with
                        // empty strings; their name, account and the current time are filled in.
                        if (user.Role == Dto.Org.UserRole.Admin || user.Role == Dto.Org.UserRole.Manager)
                        {
                            // A clause such as Dept = '#System_Var_LoginUserDeptID#' therefore
                            // ends up comparing against ''.
                            convertStr = Regex.Replace(convertStr, "#userMainDeptName#", "", RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserDeptName#", "", RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserPostID#", "", RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserPostName#", "", RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserDeptID#", "", RegexOptions.IgnoreCase);
                            // The timestamp is local time in yyyy-MM-dd HH:mm:ss form and is
                            // inserted without SqlValue, since that format produces no quote and
                            // no '$'.
                            convertStr = Regex.Replace(convertStr, "#System_Var_CurrentDateTime#", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserID#", SqlValue(Convert.ToString(user.ID ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserIdentityId#", SqlValue(Convert.ToString(user.IdentityId)), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserName#", SqlValue(Convert.ToString(user.Name ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserAccount#", SqlValue(Convert.ToString(user.Account ?? "")), RegexOptions.IgnoreCase);
                        }
                        else
                        {
                            // Other roles get their main department and position values. A null
                            // field becomes '' through ?? before it is escaped.
                            convertStr = Regex.Replace(convertStr, "#userMainDeptName#", SqlValue(Convert.ToString(user.MainDepartmentName ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_CurrentDateTime#", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserID#", SqlValue(Convert.ToString(user.ID ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserIdentityId#", SqlValue(Convert.ToString(user.IdentityId)), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserName#", SqlValue(Convert.ToString(user.Name ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserDeptID#", SqlValue(Convert.ToString(user.MainDepartmentId ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserDeptName#", SqlValue(Convert.ToString(user.MainDepartmentName ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserPostID#", SqlValue(Convert.ToString(user.MainPositionId ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserPostName#", SqlValue(Convert.ToString(user.MainPositionName ?? "")), RegexOptions.IgnoreCase);
                            convertStr = Regex.Replace(convertStr, "#System_Var_LoginUserAccount#", SqlValue(Convert.ToString(user.Account ?? "")), RegexOptions.IgnoreCase);
                        }
                    }
                    // This step runs for any role, after the user tokens, and only when a record
                    // ID is given; otherwise #recordid# is left in the output.
                    if (!string.IsNullOrEmpty(recordId))
                    {
                        // SqlValue doubles '$' too, so Regex.Replace inserts the ID literally.
                        convertStr = Regex.Replace(convertStr, "#recordid#", SqlValue(recordId), RegexOptions.IgnoreCase);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("FilterHelper ConvertVariable Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
            return convertStr;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL string literal, and '$'
        /// so Regex.Replace takes it literally. Null passes through as null.
        /// </summary>
        private static string SqlValue(string value)
        {
            // Example: O'Ne$1 becomes O''Ne$$1, which Regex.Replace then writes out as O''Ne$1.
            return value == null ? null : value.Replace("'", "''").Replace("$", "$$");
        }
    }
}
