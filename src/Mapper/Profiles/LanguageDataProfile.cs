/*
 * Maps language entries to CustomLanguageInfo by member name, except that Key is taken from
 * LangKey.
 */
using AutoMapper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    public class LanguageDataProfile : Profile
    {
        public override string ProfileName => this.GetType().Name;

        public LanguageDataProfile()
        {
            CreateMap<LanguageData, CustomLanguageInfo>()
                .ForMember(dest => dest.Key, opt => opt.MapFrom(src => src.LangKey));
        }
    }
}
