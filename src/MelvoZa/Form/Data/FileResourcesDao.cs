/*
 * Stores resource folders as rows that point to a parent, which is either another folder or the
 * form group itself. Every insert goes through Add, which fills the id, the system flag and the
 * audit fields. The bool methods wrap their row count in Try to get a result and a message. Find
 * backs the name checks: CreateFolder refuses a duplicate name under a parent, while
 * CreateHistoryFolder reuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Resource folders; the bool methods report success and put the reason of a failure into msg.
    /// </summary>
    public interface IFileResourcesDao : IBaseServiceDao<FileResourcesTable, FileResourcesData>
    {
        FileResourcesData GetDbDataById(string id);

        List<FileResourcesData> GetFileSourceByGroupId(string parentId);

        bool CreateSystemFolder(string groupId, string folderId);

        bool CreateFolder(string formGroupId, string parentId, string folderName, string userId, string folderId, out string msg);

        bool CreateHistoryFolder(string formGroupId, string parentId, string folderName, string userId, bool isSystem, out string oldFolderId);

        bool UpdateById(string folderId, string folderName, string userId, out string msg);

        bool DeleteById(string folderId, out string msg);

        bool Extis(string folderId);

        bool IsExtis(string folderId);
    }

    public class FileResourcesDao : BaseServiceDao<FileResourcesTable, FileResourcesData>, IFileResourcesDao
    {
        public FileResourcesData GetDbDataById(string id)
        {
            return GetById(id);
        }

        public List<FileResourcesData> GetFileSourceByGroupId(string parentId)
        {
            // Matches ParentId exactly, so only direct children come back, not the whole tree
            // below.
            return Query("`ParentId` = @parentId", new { parentId });
        }

        /// <summary>
        /// Creates the folder "system" directly under the group, with a new id when none is given.
        /// </summary>
        public bool CreateSystemFolder(string groupId, string folderId)
        {
            string msg;
            // The group id is both owner and parent, no user is recorded and the folder is flagged
            // system. Unlike CreateFolder, it makes no name check. Success means exactly one row
            // was inserted.
            return Try(() => Add(folderId, groupId, groupId, "system", null, true) == 1, out msg);
        }

        /// <summary>
        /// Creates a folder, with a new id when none is given; refuses a name already used under the parent.
        /// </summary>
        public bool CreateFolder(string formGroupId, string parentId, string folderName, string userId, string folderId, out string msg)
        {
            // The name check runs before any insert, so a duplicate returns false without touching
            // the table.
            if (Find(parentId, folderName) != null)
            {
                msg = "A folder named \"" + folderName + "\" already exists.";
                return false;
            }
            return Try(() => Add(folderId, formGroupId, parentId, folderName, userId, false) == 1, out msg);
        }

        /// <summary>
        /// Reuses the folder of that name under the parent, or creates it; <paramref name="oldFolderId"/> is its id.
        /// </summary>
        public bool CreateHistoryFolder(string formGroupId, string parentId, string folderName, string userId, bool isSystem, out string oldFolderId)
        {
            FileResourcesData folder = Find(parentId, folderName);
            // The id is fixed before inserting, so the caller learns it even if the insert fails.
            // For example, when a folder named v1 already exists under the parent, its id comes
            // back and nothing is inserted.
            oldFolderId = folder == null ? Guid.NewGuid().ToString() : folder.Id;
            // Copied to a local because C# does not allow an out parameter inside a lambda.
            string id = oldFolderId;
            string msg;
            // Short-circuits: an existing folder returns true without calling Add, and the message
            // from Try is dropped.
            return folder != null || Try(() => Add(id, formGroupId, parentId, folderName, userId, isSystem) == 1, out msg);
        }

        public bool UpdateById(string folderId, string folderName, string userId, out string msg)
        {
            // Success needs at least one updated row, so an unknown id gives false. ModifyTime
            // takes the local time.
            return Try(() => Execute("UPDATE " + Table + " SET `FolderName` = @folderName, `ModifyId` = @userId, `ModifyTime` = @now WHERE `Id` = @folderId",
                new { folderId, folderName, userId, now = DateTime.Now }) > 0, out msg);
        }

        public bool DeleteById(string folderId, out string msg)
        {
            return Try(() => Delete(folderId) > 0, out msg);
        }

        public bool Extis(string folderId)
        {
            return GetById(folderId) != null;
        }

        public bool IsExtis(string folderId)
        {
            // Gives the same result as Extis.
            return Extis(folderId);
        }

        private FileResourcesData Find(string parentId, string folderName)
        {
            // Exact match on both parent and name; when several rows match, the first one returned
            // is used.
            return Query("`ParentId` = @parentId AND `FolderName` = @folderName", new { parentId, folderName }).FirstOrDefault();
        }

        private int Add(string id, string formGroupId, string parentId, string folderName, string userId, bool isSystem)
        {
            DateTime now = DateTime.Now;
            return Insert(new FileResourcesData
            {
                Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id,
                ParentId = parentId,
                FolderName = folderName,
                FormGroupId = formGroupId,
                IsSystem = isSystem ? "1" : "0",
                CreateId = userId,
                CreateTime = now,
                ModifyId = userId,
                ModifyTime = now
            });
        }
    }
}
