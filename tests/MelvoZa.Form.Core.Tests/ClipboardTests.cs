/*
 * Tests that ClipboardService keeps one row per user and platform, whose Id is the user ID
 * followed by the platform name. Exist, Update and Get work on those rows.
 */
using Example;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class ClipboardTests
    {
        [Fact]
        public void CopiesAreKeptPerUserAndPlatform()
        {
            var service = ServiceHelper.Service<ClipboardService>();
            var user = Startup.SignIn("hanmei");
            try
            {
                // Removes this user's earlier rows so that Exist starts out false.
                service.ClipboardDao.Delete(service.ClipboardDao.Select(c => c.CreateId == user.ID), false);
                Assert.False(service.Exist(user, 0));

                var web = service.Create(user, new ClipboardInfo { Contents = "{\"a\":1}", FormGroupId = "g1", Platform = "" });
                Assert.Equal(user.ID, web.Id);
                Assert.True(service.Exist(user, 0));
                // Exist's second argument picks the platform: 0 matched the row with an empty
                // Platform, and 1 matches the "poos" row once it exists.
                Assert.False(service.Exist(user, 1));

                Assert.Equal(user.ID + "poos", service.Create(user, new ClipboardInfo { Contents = "{\"b\":2}", Platform = "poos" }).Id);
                Assert.True(service.Exist(user, 1));

                // Update finds the row by user and Platform and replaces Contents and FormGroupId,
                // while CreateId stays the user.
                service.Update(user, new ClipboardInfo { Contents = "{\"a\":3}", FormGroupId = "g2", Platform = "" });
                var stored = service.Get(user.ID);
                Assert.Equal("{\"a\":3}", stored.Contents);
                Assert.Equal("g2", stored.FormGroupId);
                Assert.Equal(user.ID, stored.CreateId);
                Assert.Equal("{\"b\":2}", service.Get(user.ID + "poos").Contents);
                Assert.Null(service.Get(Make.Unique("clip")));
            }
            finally
            {
                // Signs admin back in for the tests that follow in the shared collection.
                Startup.SignIn("admin");
            }
        }
    }
}
