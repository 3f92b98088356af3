/*
 * Converts between stored form rows and the API form objects. A row maps to FormDTO by member
 * name, with the group id, a fallback root id and a resolver for FormInfo. FormInfoConverter
 * rebuilds the layout from the JSON in Contents and then lays the row's columns over it.
 * FormDataConverter turns a DTO back into a row and loads its group from FormGroupDao.
 */
using AutoMapper;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json;
using System;
using System.Web;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    public class FormDataProfile : Profile
    {
        public override string ProfileName => this.GetType().Name;

        public FormDataProfile()
        {
            CreateMap<Data.FormData, FormDTO>()
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.PublishStatus))
                .ForMember(dest => dest.GroupId, opt => opt.MapFrom(src => src.FormGroup.Id))
                .ForMember(dest => dest.RootId, opt => opt.MapFrom(src=>string.IsNullOrEmpty(src.FormGroup.RootId) ? src.FormGroup.Id : src.FormGroup.RootId))
                .ForMember(dest => dest.FormInfo, opt => opt.MapFrom<Resolvers.FormInfoResolver>());
            
            CreateMap<Data.FormData, FormInfo>().ConvertUsing<FormInfoConverter>();

        }
    }
    public class FormInfoConverter : ITypeConverter<Data.FormData, FormInfo>
    {
        public FormInfo Convert(Data.FormData source, FormInfo dest, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }
            var oldFormInfo = new Compatible12To13FormInfo();

            dest = new FormInfo();
            if (!string.IsNullOrEmpty(source.Contents))
            {
                // Contents holds serialized FormInfo JSON; a null or empty Contents leaves the
                // fresh FormInfo with its defaults.
                dest = JsonConvert.DeserializeObject<FormInfo>(source.Contents);
                // Container must come back non-null from the JSON for this check. An empty
                // container means the layout may be in the older shape with Blocks at the top
                // level, so the same text is parsed again as Compatible12To13FormInfo and any
                // blocks found are moved into the container under a new hyphenated GUID id.
                if (dest.Container.Blocks.Count == 0)
                {
                    oldFormInfo = JsonConvert.DeserializeObject<Compatible12To13FormInfo>(source.Contents);
                    if (oldFormInfo.Blocks != null && oldFormInfo.Blocks.Count > 0)
                    {
                        dest.Container.Id = Guid.NewGuid().ToString("D");
                        dest.Container.Blocks = oldFormInfo.Blocks;
                    }
                }
            }
     

            // Row columns are applied after deserialization, so they win over same-named values in
            // the JSON. FormGroup must be loaded, as its Id and RootId are read directly.
            dest.DataSourceType = source.DataSourceType;
            dest.TableName = source.TableName;
            dest.FormName = source.FormName;
            dest.Description = source.Description;

            dest.Id = source.Id;
            dest.ModifiedTime = source.ModifiedTime;
            dest.CreateTime = source.CreateTime;
            dest.Status = source.PublishStatus;
            dest.Theme = source.Theme;
            dest.Assembly = source.Assembly;
            dest.JsExtend = source.JsExtend;
            dest.Style = source.Style;

            dest.GroupId = source.FormGroup.Id;
            dest.RootGroupId = source.FormGroup.RootId;

            dest.FormSettingId = source.FormSettingId;

            dest.FormVer = source.FormVer;
            dest.VerRemark =source.VerRemark;

            dest.PageType = source.PageType;



            dest.RootGroupId = source.FormGroup.RootId;

            dest.CreatorId = source.CreatorId;

            // Stored flags are integers: only 1 becomes true, so 0 and 2 both give false.
            dest.Readonly = source.Readonly == 1 ? true : false;
            dest.RequiredMark = source.RequiredMark == 1 ? true : false;
            dest.ChartTheme = source.ChartTheme;
            dest.PrimaryKey = source.PrimaryKey;
            dest.ConnStringKey = source.ConnStringKey;
            dest.Resources = source.Resources;

            return dest;
        }
    }
    public class FormDataConverter : ITypeConverter<FormDTO, Data.FormData>
    {
        public Data.FormData Convert(FormDTO source, Data.FormData dest, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }
            // A new row is always built and the destination passed in is ignored; ModifiedTime
            // comes from the local clock, not from the DTO.
            dest = new Data.FormData();
            dest.Id = source.Id;
            dest.ModifiedTime = DateTime.Now;
            dest.FormName = source.FormName;
            dest.Description = source.Description;
            dest.TableName = source.TableName;
            dest.Theme = source.Theme;
            dest.Assembly = source.Assembly;
            dest.JsExtend = source.JsExtend;
            dest.Style = source.Style;
            // Flags go back as 1 for true and 0 for false, the inverse of FormInfoConverter's
            // reading.
            dest.Readonly = source.Readonly ? 1 : 0;
            dest.RequiredMark = source.RequiredMark ? 1 : 0;
            dest.ChartTheme = source.ChartTheme;
            dest.DataSourceType = source.DataSourceType;
            dest.Contents = source.Contents;
            dest.Remark = source.Remark;
            dest.PublishStatus = source.Status;
            // The group entity is fetched by GroupId through FormGroupDao rather than mapped from
            // the DTO.
            dest.FormGroup = ServiceHelper.Service<Data.FormGroupDao>().GetById(source.GroupId);
            // Script and style fields are stored URL-decoded: "%3Cdiv%3E" becomes "<div>", and a
            // "+" becomes a space.
            dest.OnLoadBefore = HttpUtility.UrlDecode(source.OnLoadBefore);
            dest.OnLoaded = HttpUtility.UrlDecode(source.OnLoaded);
            dest.PublicExtend = HttpUtility.UrlDecode(source.PublicExtend);
            dest.PublicCss = HttpUtility.UrlDecode(source.PublicCss);
            dest.FormSettingId = source.FormSettingId;
            dest.FormVer = source.FormVer;
            dest.VerRemark = source.VerRemark;
            dest.PageType = source.PageType;
            dest.PrimaryKey = source.PrimaryKey;
            dest.ConnStringKey = source.ConnStringKey;
            dest.Resources = source.Resources;

            return dest;
        }
    }
}
