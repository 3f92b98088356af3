/*
 * Tests create, search, paging and delete in CustomFormLayoutService on three layouts whose names
 * share a prefix, so that the LayoutName filter selects just them.
 */
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class CustomFormLayoutTests
    {
        [Fact]
        public void LayoutsAreStoredSearchedPagedAndDeleted()
        {
            var service = ServiceHelper.Service<CustomFormLayoutService>();
            var prefix = Make.Unique("layout");
            var ids = new List<string>();
            foreach (var suffix in new[] { "b", "c", "a" })
            {
                var id = Guid.NewGuid().ToString();
                ids.Add(id);
                Assert.Equal(1, service.CreateCustomForm(new CustormFormDTO
                {
                    Id = id, LayoutName = prefix + suffix, LayoutCode = "{}", CreatorId = "u", CreateTime = DateTime.Now, ModifiedTime = DateTime.Now
                }));
            }

            int total;
            // Sorted descending by name, page 1 of size 2 is c then b; total counts all three
            // matches, not only the page.
            var page = service.GetCustomFormLayoutList(new CustomFormLayoutSearchInfo { LayoutName = prefix, Sort = "LayoutName", Order = "desc", PageIndex = 1, PageSize = 2 }, out total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { prefix + "c", prefix + "b" }, page.Select(l => l.LayoutName));
            // With no Order the sort is ascending, so page 2 of a, b | c holds only c.
            var last = service.GetCustomFormLayoutList(new CustomFormLayoutSearchInfo { LayoutName = prefix, Sort = "LayoutName", PageIndex = 2, PageSize = 2 }, out total);
            Assert.Equal(prefix + "c", Assert.Single(last).LayoutName);

            // A null search gives no rows and a total of 0.
            Assert.Empty(service.GetCustomFormLayoutList(null, out total));
            Assert.Equal(0, total);

            // Delete takes a comma-separated id list and returns true; an empty string returns
            // false.
            Assert.True(service.Delete(ids[0] + "," + ids[1]));
            Assert.Equal(prefix + "a", Assert.Single(service.GetCustomFormLayoutList(new CustomFormLayoutSearchInfo { LayoutName = prefix, PageIndex = 1, PageSize = 10 }, out total)).LayoutName);
            Assert.False(service.Delete(""));
        }
    }
}
