using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    /// <summary>Every test runs after the example's start, one at a time (the library keeps static state).</summary>
    [CollectionDefinition("start")]
    public class StartCollection : ICollectionFixture<StartFixture>
    {
    }

    public class StartFixture
    {
        public StartFixture()
        {
            Startup.Run();
        }
    }

    /// <summary>Data the tests make: a group under the published system group and a form in it.</summary>
    public static class Make
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static FormGroupInfo Group()
        {
            return ServiceHelper.FormGroupService.Create(Startup.SignIn("admin"), new FormGroupInfo
            {
                GroupName = Unique("group"),
                ParentId = ServiceHelper.FormGroupService.GetPublishedGroutId(),
                PublishStatus = PublishStatus.Published
            });
        }

        /// <summary>A form with the text fields title and remark, and its table.</summary>
        public static FormInfo Form(string groupId = null)
        {
            var user = Startup.SignIn("admin");
            var formDto = Program.ExampleForm(groupId ?? Group().Id, Unique("t_"), user.ID);
            formDto.Id = Unique("f");
            var formInfo = FormApi.CreateForm(formDto);
            FormHelper.AddFormFields(ServiceHelper.FormService.Get(formInfo.Id));
            return formInfo;
        }
    }
}
