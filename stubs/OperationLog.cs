// Stand-in for the platform's operation-log store (MelvoZa.ESProvider): in memory, answering the query-string subset the forms engine builds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MelvoZa.Common.Helpers;
using MelvoZa.ESProvider.Dto;

namespace MelvoZa.ESProvider.Dto
{
    public class EFormOperationLogData
    {
        public string Id { get; set; }

        public string FormId { get; set; }

        public string FormName { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string RootGroupId { get; set; }

        public string TableName { get; set; }

        public string RecordId { get; set; }

        public string OptUserId { get; set; }

        public string OptUserName { get; set; }

        public string OptBefore { get; set; }

        public string OptAfter { get; set; }

        public string OptContent { get; set; }

        public string OptTime { get; set; }

        public int OptType { get; set; }
    }
}

namespace MelvoZa.ESProvider.Log
{
    /// <summary>
    /// The operation-log store, keyed by Id, holding copies. Queries are clauses joined by " AND ":
    /// "field: [\"a\" TO *]" (text range, inclusive, * open) or "field: value" where an unescaped *
    /// is a wildcard and a backslash escapes the next character.
    /// </summary>
    public static class EFormOperationLogProvider
    {
        private static readonly OrderedDictionary<string, EFormOperationLogData> Logs = new OrderedDictionary<string, EFormOperationLogData>();

        public static EFormOperationLogData GetById(string id)
        {
            lock (Logs)
            {
                EFormOperationLogData log;
                return Logs.TryGetValue(id, out log) ? Copy(log) : null;
            }
        }

        public static void WriteLog(EFormOperationLogData log)
        {
            lock (Logs)
            {
                Logs[log.Id] = Copy(log);
            }
        }

        public static void Update(EFormOperationLogData log)
        {
            lock (Logs)
            {
                if (Logs.ContainsKey(log.Id))
                {
                    Logs[log.Id] = Copy(log);
                }
            }
        }

        public static void Delete(string id)
        {
            lock (Logs)
            {
                Logs.Remove(id);
            }
        }

        public static List<EFormOperationLogData> Search(string queryString, out long totalCount)
        {
            return Search(queryString, 1, 0, null, out totalCount);
        }

        /// <summary>
        /// Matches sorted by the one sort object the caller may send (such as new { opttime = "desc" }), then
        /// paged (pageIndex from 1; pageSize 0 or less gives all). totalCount counts the matches before paging.
        /// </summary>
        public static List<EFormOperationLogData> Search(string queryString, int pageIndex, int pageSize, List<object> sorts, out long totalCount)
        {
            var clauses = SplitClauses(queryString).Select(ParseClause).ToList();
            List<EFormOperationLogData> matches;
            lock (Logs)
            {
                matches = Logs.Values.Where(l => clauses.All(c => c(l))).Select(Copy).ToList();
            }

            totalCount = matches.Count;
            IEnumerable<EFormOperationLogData> result = matches;
            var sort = sorts == null ? null : sorts.FirstOrDefault();
            if (sort != null)
            {
                var property = sort.GetType().GetProperties().Single();
                Func<EFormOperationLogData, object> key = l => FieldValue(l, property.Name);
                result = string.Equals(property.GetValue(sort) as string, "desc", StringComparison.OrdinalIgnoreCase)
                    ? matches.OrderByDescending(key)
                    : matches.OrderBy(key);
            }

            if (pageSize > 0)
            {
                result = result.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize);
            }

            return result.ToList();
        }

        private static EFormOperationLogData Copy(EFormOperationLogData log)
        {
            return TransExpV2<EFormOperationLogData, EFormOperationLogData>.Trans(log);
        }

        private static object FieldValue(EFormOperationLogData log, string field)
        {
            var property = typeof(EFormOperationLogData).GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property == null ? null : property.GetValue(log);
        }

        private static IEnumerable<string> SplitClauses(string query)
        {
            var start = 0;
            for (var i = 0; i < query.Length; i++)
            {
                if (query[i] == '\\')
                {
                    i++;
                }
                else if (string.CompareOrdinal(query, i, " AND ", 0, 5) == 0)
                {
                    yield return query.Substring(start, i - start);
                    start = i + 5;
                    i += 4;
                }
            }

            yield return query.Substring(start);
        }

        private static Func<EFormOperationLogData, bool> ParseClause(string clause)
        {
            var colon = clause.IndexOf(':');
            if (colon < 0)
            {
                throw new FormatException("Unsupported query clause: " + clause);
            }

            var field = clause.Substring(0, colon).Trim();
            var value = clause.Substring(colon + 1).TrimStart();
            var range = Regex.Match(value, "^\\[(\\*|\"([^\"]*)\") TO (\\*|\"([^\"]*)\")\\]$");
            if (range.Success)
            {
                var from = range.Groups[2].Success ? range.Groups[2].Value : null;
                var to = range.Groups[4].Success ? range.Groups[4].Value : null;
                return l =>
                {
                    var text = FieldText(l, field);
                    return text != null && (from == null || string.CompareOrdinal(text, from) >= 0) && (to == null || string.CompareOrdinal(text, to) <= 0);
                };
            }

            var pattern = new Regex("^" + WildcardPattern(value) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return l =>
            {
                var text = FieldText(l, field);
                return text != null && pattern.IsMatch(text);
            };
        }

        private static string FieldText(EFormOperationLogData log, string field)
        {
            var value = FieldValue(log, field);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string WildcardPattern(string value)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    builder.Append(Regex.Escape(value[++i].ToString()));
                }
                else
                {
                    builder.Append(value[i] == '*' ? ".*" : Regex.Escape(value[i].ToString()));
                }
            }

            return builder.ToString();
        }
    }
}
