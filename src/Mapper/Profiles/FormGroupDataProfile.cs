/*
 * Maps form groups to FormGroupInfo by member name, replacing a null ParentId or RootId with an
 * empty string and leaving Perm and Children out of the mapping entirely.
 */
using AutoMapper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    public class FormGroupDataProfile:Profile
    {
        public override string ProfileName => this.GetType().Name;
        public FormGroupDataProfile()
        {
            CreateMap<FormGroupData, FormGroupInfo>()
                .ForMember(dest => dest.ParentId, opt => opt.NullSubstitute(string.Empty))
                .ForMember(dest => dest.RootId, opt => opt.NullSubstitute(string.Empty))
                .ForMember(group => group.Perm, opt => opt.Ignore())
                .ForMember(dest => dest.Children, opt => opt.Ignore());
        }
    }
}
