using System.Text.RegularExpressions;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Helper
{
    /// <summary>
    /// Checks SQL text before it is run.
    /// </summary>
    public class SafeHelper
    {
        /// <summary>
        /// Stacked statements, comments and schema, privilege or shell commands.
        /// </summary>
        private static readonly Regex DangerousSql = new Regex(
            @";\s*\S|--|/\*|\b(drop|truncate|alter|create|grant|revoke|shutdown|xp_cmdshell|sp_executesql)\b",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// true when the SQL is dangerous.
        /// </summary>
        public static bool checkSqlDanger(string sql)
        {
            return DangerousSql.IsMatch(sql);
        }
    }
}
