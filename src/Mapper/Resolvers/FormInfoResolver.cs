/*
 * Builds a FormInfo from a stored form record: the JSON in Contents supplies the layout, then the
 * record's own columns overwrite the descriptive fields. Contents in an older shape, with
 * top-level Blocks and no container blocks, have those blocks moved under the container with a
 * fresh id.
 */
using AutoMapper;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.Data;
using Newtonsoft.Json;
using System;

namespace MelvoZa.Form.Core.Mapper.Resolvers
{
    public class FormInfoResolver : IValueResolver<FormData, FormDTO, FormInfo>
    {
        public FormInfo Resolve(FormData src, FormDTO destination, FormInfo destMember, ResolutionContext context)
        {
            Compatible12To13FormInfo formInfoVer12 = null;
            FormInfo info = null;
            // An empty or null Contents is replaced with an empty JSON object on the source record
            // itself.
            if (string.IsNullOrEmpty(src.Contents)) src.Contents = "{}";

            if (!String.IsNullOrEmpty(src.Contents))
            { 
                 info = JsonConvert.DeserializeObject<FormInfo>(src.Contents);
                // Zero container blocks triggers a second parse of the same text in the older
                // shape; only if that yields blocks are they moved over, with a new hyphenated
                // GUID as the container id.
                if (info.Container.Blocks.Count == 0) {//======1.2-1.3版本兼容
                    formInfoVer12 = JsonConvert.DeserializeObject<Compatible12To13FormInfo>(src.Contents);
                    if (formInfoVer12 != null && formInfoVer12.Blocks!=null && formInfoVer12.Blocks.Count > 0)
                    {
                        info.Container.Id = Guid.NewGuid().ToString("D");
                        info.Container.Blocks = formInfoVer12.Blocks;
                    }
                }
                info.Style = src.Style;
                info.Theme = src.Theme;
                info.JsExtend = src.JsExtend;
                info.Id = src.Id;
                info.FormName = src.FormName;
                // Stored as integers: only 1 gives true, so 0, 2 or any other value gives false.
                info.Readonly = src.Readonly == 1 ? true : false;
                info.RequiredMark = src.RequiredMark == 1 ? true : false;
                info.ChartTheme = src.ChartTheme;
                info.Status = src.PublishStatus;
                info.ModifiedTime = src.ModifiedTime;
                // Both group ids are read through FormGroup, so a source record without it throws
                // here.
                info.GroupId = src.FormGroup.Id;
                info.RootGroupId = src.FormGroup.RootId;
                info.DataSourceType = src.DataSourceType;
                info.CreateTime = src.CreateTime;
                info.CreatorId = src.CreatorId;
                info.TableName = src.TableName;
                info.PageType = src.PageType;
                info.FormSettingId = src.FormSettingId;
                info.FormVer = src.FormVer;
                info.VerRemark = src.VerRemark;
                info.PrimaryKey = src.PrimaryKey;
                info.ConnStringKey = src.ConnStringKey;
                info.Resources = src.Resources;
            }
            return info;
        }
    }
}
