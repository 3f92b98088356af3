/*
 * Maps clipboard records to ClipboardInfo by member name, turning a null Contents, CreateId,
 * FormGroupId or Id into an empty string and copying Platform through an explicit source
 * expression.
 */
using AutoMapper;

namespace MelvoZa.Form.Core.Mapper.Profiles
{
    class ClipboardDataProfile: Profile
    {
        public ClipboardDataProfile()
        {
            CreateMap<Data.ClipboardData, IApi.Domain.ClipboardInfo>()
                .ForMember(dest => dest.Contents, opt => opt.NullSubstitute(string.Empty))
                .ForMember(dest => dest.CreateId, opt => opt.NullSubstitute(string.Empty))
                .ForMember(dest => dest.FormGroupId, opt => opt.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Id, opt => opt.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Platform, opt => opt.MapFrom(src=>src.Platform));
        }

        /// <summary>
        /// The profile name is the runtime type name, for example "ClipboardDataProfile".
        /// </summary>
        public override string ProfileName => this.GetType().Name;
    }
}
