/*
 * Builds operation-log entries with AutoMapper. Log data and OperationLogInfo map to each other by
 * member name. Forms, form DTOs, groups, attachments and templates each go through their own
 * converter that fills a new log entry. Every converter except the template one gives its entry a
 * fresh GUID id, the current user from FormHelper and the local time as text; the template
 * converter takes its id and user from the template. Every converter leaves OptBefore and OptAfter
 * empty.
 */
using AutoMapper;
using MelvoZa.ESProvider.Dto;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    public class OperationLogDataProfile : Profile
    {
        public OperationLogDataProfile()
        {
            // Plain two-way maps: members are matched by name in each direction.
            CreateMap<EFormOperationLogData, OperationLogInfo>();
            CreateMap<OperationLogInfo, EFormOperationLogData>();
            // Each source type below has a custom converter, so member names play no part and the
            // result is whatever the converter builds.
            CreateMap<FormData, EFormOperationLogData>().ConvertUsing<FormData2OperationLogDataConverter>();
            CreateMap<FormDTO, EFormOperationLogData>().ConvertUsing<FormDto2OperationLogDataConverter>();
            CreateMap<FormGroupData, EFormOperationLogData>().ConvertUsing<FormGroupData2OperationLogDataConverter>();
            CreateMap<FormGroupInfo, EFormOperationLogData>().ConvertUsing<FormGroupInfo2OperationLogDataConverter>();
            CreateMap<AttachmentData, EFormOperationLogData>().ConvertUsing<AttachmentData2OperationLogDataConverter>();
            CreateMap<FormTemplateInfo, EFormOperationLogData>().ConvertUsing<FormTemplateInfo2OperationLogDataConverter>();

        }
        public override string ProfileName => this.GetType().Name;
    }

    public class FormData2OperationLogDataConverter : ITypeConverter<FormData, EFormOperationLogData>
    {
        /// <summary>
        /// The "yyyy-MM-dd HH:mm:ss" format uses a 24-hour clock with zero padding, so 2:05 pm is
        /// written 14:05:00; Guid.ToString() gives the hyphenated 36-character form.
        /// </summary>
        public EFormOperationLogData Convert(FormData source, EFormOperationLogData destination, ResolutionContext context)
        {
            // FormGroup must be loaded, since its Id, GroupName and RootId are read directly.
            // RootGroupId is copied as stored, with no fallback to the group's own Id.
            destination = new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                FormId = source.Id,
                FormName = source.FormName,
                OptUserId = FormHelper.GetCurrentUserId(),
                OptUserName = FormHelper.GetCurrentUserName(),
                GroupId = source.FormGroup.Id,
                GroupName = source.FormGroup.GroupName,
                RootGroupId = source.FormGroup.RootId,
                TableName = source.TableName,
                RecordId = string.Empty,
                OptBefore = string.Empty,
                OptAfter = string.Empty,
                OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return destination;
        }
    }
    public class FormGroupData2OperationLogDataConverter : ITypeConverter<FormGroupData, EFormOperationLogData>
    {
        /// <summary>
        /// Only the group's id and name identify the entry; the form members, RootGroupId and
        /// TableName are not set here.
        /// </summary>
        public EFormOperationLogData Convert(FormGroupData source, EFormOperationLogData destination, ResolutionContext context)
        {
            destination = new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                OptUserId = FormHelper.GetCurrentUserId(),
                OptUserName = FormHelper.GetCurrentUserName(),
                GroupId=source.Id,
                GroupName=source.GroupName,
                RecordId = string.Empty,
                OptBefore = string.Empty,
                OptAfter = string.Empty,
                OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return destination;
        }
    }

    public class FormGroupInfo2OperationLogDataConverter : ITypeConverter<FormGroupInfo, EFormOperationLogData>
    {
        /// <summary>
        /// Same shape as the FormGroupData converter, so a group logged from its stored row or from
        /// its API object fills the same members.
        /// </summary>
        public EFormOperationLogData Convert(FormGroupInfo source, EFormOperationLogData destination, ResolutionContext context)
        {
            destination = new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                OptUserId = FormHelper.GetCurrentUserId(),
                OptUserName = FormHelper.GetCurrentUserName(),
                GroupId = source.Id,
                GroupName = source.GroupName,
                RecordId = string.Empty,
                OptBefore = string.Empty,
                OptAfter = string.Empty,
                OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return destination;
        }
    }
    public class FormDto2OperationLogDataConverter : ITypeConverter<FormDTO, EFormOperationLogData>
    {
        public EFormOperationLogData Convert(FormDTO source, EFormOperationLogData destination, ResolutionContext context)
        {
            // The DTO carries only GroupId, so the group is loaded to get its name; when the
            // lookup returns null the name is empty but GroupId is still copied.
            var group = ServiceHelper.Service<FormGroupDao>().GetById(source.GroupId);

            destination = new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                FormId = source.Id,
                FormName = source.FormName,
                OptUserId = FormHelper.GetCurrentUserId(),
                OptUserName = FormHelper.GetCurrentUserName(),
                GroupId = source.GroupId,
                GroupName = group==null?string.Empty:group.GroupName,
                RecordId = string.Empty,
                OptBefore = string.Empty,
                OptAfter = string.Empty,
                OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return destination;
        }
    }

    /// <summary>
    /// Template entries keep the template's Id, and its modifier as the user; the caller sets the
    /// time, type and content, and the other members are empty.
    /// </summary>
    public class FormTemplateInfo2OperationLogDataConverter : ITypeConverter<FormTemplateInfo, EFormOperationLogData>
    {
        /// <summary>
        /// Id is the template's own Id rather than a new GUID, so converting the same template
        /// twice yields entries with the same Id.
        /// </summary>
        public EFormOperationLogData Convert(FormTemplateInfo source, EFormOperationLogData destination, ResolutionContext context)
        {
            destination = new EFormOperationLogData
            {
                Id = source.Id,
                FormId = string.Empty,
                FormName = string.Empty,
                OptUserId = source.ModifiedID,
                OptUserName = source.ModifiedfyOperatorName,
                GroupId = string.Empty,
                GroupName = string.Empty,
                RootGroupId = string.Empty,
                TableName = string.Empty,
                RecordId = string.Empty,
                OptBefore = string.Empty,
                OptAfter = string.Empty
            };
            return destination;
        }
    }

    public class AttachmentData2OperationLogDataConverter : ITypeConverter<AttachmentData, EFormOperationLogData>
    {
        public EFormOperationLogData Convert(AttachmentData source, EFormOperationLogData destination, ResolutionContext context)
        {
            // An attachment is tied to its log entry only through RecordId, which takes RefId; the
            // form and group members are empty.
            destination = new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                FormId = string.Empty,
                FormName = string.Empty,
                OptUserId = FormHelper.GetCurrentUserId(),
                OptUserName = FormHelper.GetCurrentUserName(),
                GroupId = string.Empty,
                GroupName = string.Empty,
                RecordId = source.RefId,
                OptBefore = string.Empty,
                OptAfter = string.Empty,
                OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return destination;
        }
    }
}
