/*
 * Stores the files inside resource folders, one row per file with its folder, group, type, size
 * and two paths. File builds every new or rewritten row, with the same user and local time as
 * creator and modifier. The writes wrap their row counts in Try to get a result and a message.
 * CreateHistoryFile inserts or rewrites by id, while the other writes insert, update or delete
 * plain rows.
 */
using System;
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Files of the resource folders; the bool methods report success and put the reason of a failure into msg.
    /// </summary>
    public interface IFileResourcesDetailDao : IBaseServiceDao<FileResourcesDetailTable, FileResourcesDetailData>
    {
        IEnumerable<FileResourcesDetailData> GetFileSourceByFolderId(string folderId);

        IEnumerable<FileResourcesDetailData> GetFileSourceByRootGroupId(string groupId, string extension);

        IEnumerable<FileResourcesDetailData> GetFileSourceById(string fileId);

        bool CreateFile(string folderId, string fileId, string fileName, long fileSize, string type, string userId, string filePath, string storagePath, string groupId, out string msg);

        bool CreateHistoryFile(string folderId, string fileId, string fileName, long fileSize, string type, string userId, string filePath, string storagePath, string groupId, out string msg);

        bool UpdateById(string fileId, string fileName, long fileSize, string userId, string storagePath, out string msg);

        bool DeleteById(string fileId, out string msg);

        bool DeleteByFolderId(string folderId, out string msg);

        bool Extis(string fileId);
    }

    public class FileResourcesDetailDao : BaseServiceDao<FileResourcesDetailTable, FileResourcesDetailData>, IFileResourcesDetailDao
    {
        public IEnumerable<FileResourcesDetailData> GetFileSourceByFolderId(string folderId)
        {
            // Only the files directly in this folder.
            return Query("`FolderId` = @folderId", new { folderId });
        }

        /// <summary>
        /// The files of the group, only those with the extension (ignoring case) when one is given.
        /// </summary>
        public IEnumerable<FileResourcesDetailData> GetFileSourceByRootGroupId(string groupId, string extension)
        {
            // The extension clause is added only when an extension is given. Both sides are
            // lowered, so PDF matches a stored pdf.
            return Query(Where("`GroupId` = @groupId", If(extension, "LOWER(`FileType`) = LOWER(@extension)")), new { groupId, extension });
        }

        public IEnumerable<FileResourcesDetailData> GetFileSourceById(string fileId)
        {
            // Filters on Id but returns a sequence, which is empty when no row has that id.
            return Query("`Id` = @fileId", new { fileId });
        }

        public bool CreateFile(string folderId, string fileId, string fileName, long fileSize, string type, string userId, string filePath, string storagePath, string groupId, out string msg)
        {
            // The id is used as given; unlike folders, no id is generated when it is empty.
            // Success means exactly one row was inserted.
            return Try(() => Insert(File(folderId, fileId, fileName, fileSize, type, userId, filePath, storagePath, groupId)) == 1, out msg);
        }

        /// <summary>
        /// Creates the file, or rewrites it when the id exists.
        /// </summary>
        public bool CreateHistoryFile(string folderId, string fileId, string fileName, long fileSize, string type, string userId, string filePath, string storagePath, string groupId, out string msg)
        {
            FileResourcesDetailData file = File(folderId, fileId, fileName, fileSize, type, userId, filePath, storagePath, groupId);
            // The existence check and the write are separate statements. The row passed to Update
            // carries a fresh CreateId and CreateTime as well as the modify fields.
            return Try(() => (Extis(fileId) ? Update(file) : Insert(file)) == 1, out msg);
        }

        public bool UpdateById(string fileId, string fileName, long fileSize, string userId, string storagePath, out string msg)
        {
            // Changes only name, size, storage path and modifier, leaving type, file path, folder
            // and group as they were. An unknown id updates nothing and gives false.
            return Try(() => Execute("UPDATE " + Table + " SET `FileName` = @fileName, `FileSize` = @fileSize, `StoragePath` = @storagePath,"
                + " `ModifyId` = @userId, `ModifyTime` = @now WHERE `Id` = @fileId",
                new { fileId, fileName, fileSize, userId, storagePath, now = DateTime.Now }) > 0, out msg);
        }

        public bool DeleteById(string fileId, out string msg)
        {
            return Try(() => Delete(fileId) > 0, out msg);
        }

        public bool DeleteByFolderId(string folderId, out string msg)
        {
            // A count of zero passes, so a folder without files still reports success, and the
            // result is false only when the delete fails.
            return Try(() => Execute("DELETE" + From("`FolderId` = @folderId"), new { folderId }) >= 0, out msg);
        }

        public bool Extis(string fileId)
        {
            return GetById(fileId) != null;
        }

        /// <summary>
        /// CreateTime and ModifyTime share one DateTime.Now, so they start out equal.
        /// </summary>
        private static FileResourcesDetailData File(string folderId, string fileId, string fileName, long fileSize, string type, string userId, string filePath, string storagePath, string groupId)
        {
            DateTime now = DateTime.Now;
            return new FileResourcesDetailData
            {
                Id = fileId,
                FolderId = folderId,
                FileName = fileName,
                FileSize = fileSize,
                FileType = type,
                GroupId = groupId,
                CreateId = userId,
                CreateTime = now,
                ModifyId = userId,
                ModifyTime = now,
                StoragePath = storagePath,
                FilePath = filePath
            };
        }
    }
}
