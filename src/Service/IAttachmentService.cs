using System;
using System.Collections.Generic;
using MelvoZa.Dto.Org;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// Attachment access for form records; the DAO is exposed so callers can reach queries not
    /// wrapped here.
    /// </summary>
    public interface IAttachmentService
    {
        IAttachmentDao AttachmentDao { get; }

        /// <summary>
        /// 根据附件附属字段构造附件记录
        /// </summary>
        /// <param name="userInfo">用户信息</param>
        /// <returns>附件记录列表</returns>
        IList<Object> GetAttachmentField(UserInfo userInfo);

        /// <summary>
        /// 获取附件
        /// </summary>
        /// <param name="userInfo">用户信息</param>
        /// <param name="recordId">记录主键ID</param>
        /// <param name="controlId">控件名称</param>
        /// <param name="orderField">排序字段</param>
        /// <param name="ascending">是否升序,其余为降序：默认false</param>
        /// <returns>附加信息列表</returns>
        IList<AttachmentInfo> GetAttachments(UserInfo userInfo, string recordId, string controlId, string orderField, bool ascending=false);

        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);

        /// <summary>
        /// 保存附件信息
        /// </summary>
        void Save(UserInfo userInfo, IList<AttachmentInfo> attachmentInfoList, string recordId);
    }
}
