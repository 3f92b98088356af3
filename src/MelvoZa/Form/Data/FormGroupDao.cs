/*
 * Reads form groups and manages their shares. A row in c_formgroupshare makes GroupId's forms
 * count for ShareGroupId in FormDao's shared queries. Groups are looked up by id, by app id or by
 * the fixed list of system ids. Shares are read from either side and replaced as a whole set.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace MelvoZa.Form.Data
{
    public interface IFormGroupDao : IBaseServiceDao<FormGroupTable, FormGroupData>
    {
        IEnumerable<FormGroupData> GetSystemFormGroup();

        FormGroupData GetDataByAppId(string appId);

        FormGroupData GetDbDataById(string id);

        bool IsExtis(string id);

        /// <summary>
        /// The groups shared to <paramref name="toGroupId"/>.
        /// </summary>
        IEnumerable<FormGroupData> GetShareFromGroups(string toGroupId);

        /// <summary>
        /// The ids of the groups <paramref name="fromGroupId"/> is shared to.
        /// </summary>
        IEnumerable<string> GetShareToGroupIds(string fromGroupId);

        /// <summary>
        /// Replaces the groups <paramref name="fromGroupId"/> is shared to.
        /// </summary>
        void SetShareToGroups(string fromGroupId, IEnumerable<string> toGroupIds);
    }

    /// <summary>
    /// Form groups (c_formgroup) and their shares (c_formgroupshare: GroupId shared to ShareGroupId).
    /// </summary>
    public class FormGroupDao : BaseServiceDao<FormGroupTable, FormGroupData>, IFormGroupDao
    {
        /// <summary>
        /// Fixed ids, compared as they stand.
        /// </summary>
        private static readonly string[] SystemGroupIds = { "ef8c4c74-0133-4027-ba6d-6c9c645e41b1", "f456fb87-93f6-47ba-bbfa-177bbaa11ea5" };

        public IEnumerable<FormGroupData> GetSystemFormGroup()
        {
            // Returns only the listed ids that have rows, so between zero and two groups.
            return Query("`Id` IN @ids", new { ids = SystemGroupIds });
        }

        public FormGroupData GetDataByAppId(string appId)
        {
            // First match, or null when no group has this app id.
            return Query("`AppId` = @appId", new { appId }).FirstOrDefault();
        }

        public FormGroupData GetDbDataById(string id)
        {
            return GetById(id);
        }

        public bool IsExtis(string id)
        {
            return GetById(id) != null;
        }

        public IEnumerable<FormGroupData> GetShareFromGroups(string toGroupId)
        {
            return Query("`Id` IN (SELECT `GroupId` FROM `c_formgroupshare` WHERE `ShareGroupId` = @toGroupId)", new { toGroupId });
        }

        public IEnumerable<string> GetShareToGroupIds(string fromGroupId)
        {
            // Sorted by ShareGroupId, so the order is stable.
            return Rows<string>("SELECT `ShareGroupId` FROM `c_formgroupshare` WHERE `GroupId` = @fromGroupId ORDER BY `ShareGroupId`", new { fromGroupId });
        }

        public void SetShareToGroups(string fromGroupId, IEnumerable<string> toGroupIds)
        {
            // The delete and the inserts get the same transaction, so together they replace the
            // whole set; an empty list only clears the shares.
            Run(true, (conn, tx) =>
            {
                conn.Execute("DELETE FROM `c_formgroupshare` WHERE `GroupId` = @fromGroupId", new { fromGroupId }, tx);
                // Dapper runs the insert once per list element. Distinct keeps a repeated id from
                // adding two rows, and a null toGroupIds throws in Distinct.
                return conn.Execute("INSERT INTO `c_formgroupshare` (`GroupId`, `ShareGroupId`) VALUES (@fromGroupId, @toGroupId)",
                    toGroupIds.Distinct().Select(toGroupId => new { fromGroupId, toGroupId }).ToList(), tx);
            });
        }
    }
}
