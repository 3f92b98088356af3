/*
 * Registers the six mapping profiles with the static AutoMapper instance and then validates them.
 * A destination member that is neither mapped nor ignored makes Configure throw, rather than a
 * later Map call.
 */
using AutoMapper;
using MelvoZa.Form.Core.Mapper.Profiles;

namespace MelvoZa.Form.Core.Mapper
{
    using Mapper = AutoMapper.Mapper;
    /// <summary>
    /// Auto mapper configuration.
    /// </summary>
    public class AutoMapperConfiguration
    {
        /// <summary>
        /// Configure this instance.
        /// </summary>
        public static void Configure()
        {
            Mapper.Initialize(cfg =>
            {
                cfg.AddProfile<AttachmentDataProfile>();
                cfg.AddProfile<FormDataProfile>();
                cfg.AddProfile<FormGroupDataProfile>();
                cfg.AddProfile<OperationLogDataProfile>();
                cfg.AddProfile<LanguageDataProfile>();
                cfg.AddProfile<ClipboardDataProfile>();
            });
            Mapper.AssertConfigurationIsValid();
        }
    }
}
