/*
 * Defines a two-way mapping between stored attachment records and attachment domain objects, with
 * the escaped text fields URL-decoded on the way back to storage.
 */
using AutoMapper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System;
using System.Net;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    public class AttachmentDataProfile : Profile
    {
        public override string ProfileName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public AttachmentDataProfile()
        {
            // The escaped fields and OperateType have no source on the record, so they are ignored
            // to pass configuration validation and stay unset after mapping.
            CreateMap<AttachmentData, AttachmentInfo>()
                .ForMember(dest => dest.EscapeFileType, opt => opt.Ignore())
                .ForMember(dest => dest.EscapeName, opt => opt.Ignore())
                .ForMember(dest => dest.EscapeRemark, opt => opt.Ignore())
                .ForMember(dest => dest.OperateType, opt => opt.Ignore());

            // Name, remark and file type are filled from their escaped counterparts by URL
            // decoding; for example "a%20b" and "a+b" both become "a b".
            CreateMap<AttachmentInfo, AttachmentData>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => WebUtility.UrlDecode(Convert.ToString(src.EscapeName))))
                .ForMember(dest => dest.Remark, opt => opt.MapFrom(src => WebUtility.UrlDecode(Convert.ToString(src.EscapeRemark))))
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => WebUtility.UrlDecode(Convert.ToString(src.EscapeFileType))));
        }
    }
}
