/*
 * Maps attachment records between the stored AttachmentData form and the AttachmentInfo form
 * callers use, with AutoMapper. It reads records through IAttachmentDao and applies batches of
 * changes. Save walks a list, stamps each item with the owning record id, and dispatches on its
 * operate type to insert, update or delete. After each data-layer call it writes an operation-log
 * entry. Inserts are guarded by IsExist, so resubmitting the same file for the same record adds no
 * second row. AutoMapper's static maps between these types must be configured before any method
 * here runs.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using AutoMapper;

using MelvoZa.Dto.Org;
using MelvoZa.ESProvider.Dto;
using MelvoZa.ESProvider.Log;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json;

namespace MelvoZa.Form.Core.Service
{
    using Mapper = AutoMapper.Mapper;
    /// <summary>
    /// 附件信息接口实现类
    /// </summary>
    public class AttachmentService : IAttachmentService
    {
        /// <summary>
        /// 附件数据层
        /// </summary>
        public IAttachmentDao AttachmentDao { get; private set; }

        public AttachmentService()
        {
            // Resolves the concrete AttachmentDao once per service instance. The private setter
            // keeps that choice fixed for the instance's lifetime.
            AttachmentDao = ServiceHelper.Service<AttachmentDao>();
        }

        public string MapColumn(string propertyName)
        {
            // Translates a property name to a column name through the DAO's lookup table. No
            // fallback is applied here for names the table lacks.
            return AttachmentDao.ColumnValues[propertyName];
        }

        private void DecodeAttachmentInfo(IList<AttachmentInfo> attachmentsInfo)
        {
            foreach (AttachmentInfo attachmentInfo in attachmentsInfo)
            {
                DecodeAttachmentInfo(attachmentInfo);
            }
        }

        private void DecodeAttachmentInfo(AttachmentInfo attachmentInfo)
        {
        }

        public IList<AttachmentInfo> GetAttachments(UserInfo userInfo, string recordId, string controlId, string orderField, bool ascending = false)
        {
            // ToList runs the DAO query once before each row is projected to AttachmentInfo. Since
            // ascending defaults to false, results come back ordered by orderField descending
            // unless the caller asks otherwise.
            return AttachmentDao.GetAttachments(recordId, controlId, orderField, ascending)
                   .ToList()
                   .Select(Mapper.Map<AttachmentData, AttachmentInfo>).ToList();
        }

        public IList<dynamic> GetAttachmentField(UserInfo userInfo)
        {
            // Builds one ExpandoObject per public property of AttachmentData, each carrying only a
            // Name member. Reflection does not guarantee property order, so callers should not
            // rely on the sequence.
            List<dynamic> properties = new List<dynamic>();
            dynamic field = null;
            foreach (var p in typeof(AttachmentData).GetProperties())
            {
                // A fresh object per iteration keeps each list entry distinct; reusing one
                // instance would make every entry share the last name.
                field = new ExpandoObject();
                field.Name = p.Name;
                properties.Add(field);
            }
            return properties;
        }

        public void Save(UserInfo userInfo, IList<AttachmentInfo> attachmentInfoList, string recordId)
        {
            AttachmentData attachmentData = null;
            foreach (AttachmentInfo attachmentInfo in attachmentInfoList)
            {
                attachmentData = Mapper.Map<AttachmentInfo, AttachmentData>(attachmentInfo);
                // The recordId argument overrides any RefId carried on the incoming item, so all
                // items in one call attach to the same record.
                attachmentData.RefId = recordId;
                switch (attachmentInfo.OperateType)
                {
                    // None is handled exactly like Add: the item is inserted if it is not already
                    // stored.
                    case AttachmentOperateType.None:
                    case AttachmentOperateType.Add:
                        // Items are matched by record and file id. For example, if recordId "r1"
                        // already has FileId 7, a second Add of file 7 to "r1" is skipped and no
                        // log entry is written.
                        if (!IsExist(attachmentData.RefId, attachmentData.FileId))
                        {
                            AttachmentDao.Insert(attachmentData);
                            Created(userInfo, attachmentData);
                        }
                        break;
                    case AttachmentOperateType.Modify:
                        // The stored row is read before Update so that the log entry describes the
                        // state before the change.
                        var snapshot = AttachmentDao.GetById(attachmentInfo.Id);
                        AttachmentDao.Update(attachmentData);
                        Updated(userInfo, snapshot, attachmentData);
                        break;
                    case AttachmentOperateType.Del:
                        // Delete receives the mapped incoming data, and the log entry is built
                        // from that same data, not from a stored copy.
                        AttachmentDao.Delete(attachmentData);
                        Deleted(userInfo, attachmentData);
                        break;
                    // Operate types not listed above are ignored without error.
                    default:
                        break;
                }
            }
        }

        private void Created(UserInfo userInfo, AttachmentData snapshotInfo)
        {
            try
            {
                // Builds the log entry from the inserted data and stamps it with local time as
                // text. It sets a numeric operation type distinct from the modify and delete
                // codes, plus a readable message containing the attachment name.
                EFormOperationLogData snapshot = Mapper.Map<AttachmentData, EFormOperationLogData>(snapshotInfo);
                snapshot.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                snapshot.OptType = 131072;
                snapshot.OptContent = "add attachment " + snapshotInfo.Name;
                EFormOperationLogProvider.WriteLog(snapshot);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Updated(UserInfo userInfo, AttachmentData snapshotData, AttachmentData updateInfo)
        {
            // The message and mapped fields come from the pre-update snapshot, so a rename logs
            // the old name.
            EFormOperationLogData snapshot = Mapper.Map<AttachmentData, EFormOperationLogData>(snapshotData);
            snapshot.OptType = 262144;
            snapshot.OptContent = "modify attachment " + snapshotData.Name;
            snapshot.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            EFormOperationLogProvider.WriteLog(snapshot);
        }

        private void Deleted(UserInfo userInfo, AttachmentData snapshotData)
        {
            EFormOperationLogData snapshot = Mapper.Map<AttachmentData, EFormOperationLogData>(snapshotData);
            snapshot.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            snapshot.OptType = 524288;
            snapshot.OptContent = "delete attachment " + snapshotData.Name;
            EFormOperationLogProvider.WriteLog(snapshot);
        }

        private bool IsExist(string refId, int fileId)
        {
            try
            {
                // The predicate filters the DAO's rows, and Any reports true as soon as one row
                // has the same RefId and FileId.
                return AttachmentDao.Select(s => { return s.RefId == refId && s.FileId == fileId; }).Any();
            }
            catch
            {
                throw;
            }
        }
    }
}
