/*
 * Tests that CommonControlHelper1.GetCategories turns a folder tree into control categories. Each
 * subfolder of root is a category and each of its subfolders is a control. Names, sort keys,
 * icons, scripts and links come from config.xml, and file paths are made relative to root.
 */
using MelvoZa.Form.Core.Helper;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class ControlCatalogueTests
    {
        /// <summary>
        /// Writes config.xml with the elements inside a Config root; null leaves the folder without
        /// one.
        /// </summary>
        private static DirectoryInfo Folder(DirectoryInfo parent, string name, string config)
        {
            var dir = parent.CreateSubdirectory(name);
            if (config != null)
                File.WriteAllText(Path.Combine(dir.FullName, "config.xml"), "<Config>" + config + "</Config>");
            return dir;
        }

        [Fact]
        public void CategoriesAndControlsAreSortedWithTheirPaths()
        {
            var root = Directory.CreateTempSubdirectory("controls");
            try
            {
                var basic = Folder(root, "basic", "<Name>Basic</Name><Sort>2</Sort>");
                Folder(basic, "text", "<Name>Text</Name><Sort>5</Sort><Icon>text.png</Icon><Type>edoc2TextBox</Type>"
                    + "<Script>text.js</Script><Script type=\"design\">design.js</Script><Link>text.css</Link>");
                Folder(basic, "date", "<Name>Date</Name><Sort>1</Sort><Icon>i/date.png</Icon><Type>edoc2Date</Type>");
                Folder(basic, "raw", null);
                Folder(root, "layout", "<Name>Layout</Name><Sort>1</Sort>");
                Folder(root, "misc", null);

                var categories = CommonControlHelper1.GetCategories(root, false);
                // A folder without config.xml is named after the folder and sorts ahead of Sort 1,
                // so misc comes first, then layout (1) and basic (2).
                Assert.Equal(new[] { "misc", "Layout", "Basic" }, categories.Select(c => c.Name));
                var controls = categories[2].Controls;
                Assert.Equal(new[] { "raw", "Date", "Text" }, controls.Select(c => c.Name));
                // Paths are prefixed with the category and control folders, so icon i/date.png in
                // basic/date becomes basic/date/i/date.png.
                Assert.Equal("basic/date/i/date.png", controls[1].Icon);
                var text = controls[2];
                Assert.Equal(new[] { "basic/text/text.png", "edoc2TextBox" }, new[] { text.Icon, text.Type });
                // With false, the design script is listed too; with true, in the next assertion,
                // only the plain script remains.
                Assert.Equal(new[] { "basic/text/text.js", "basic/text/design.js" }, text.Scripts);
                Assert.Equal(new[] { "basic/text/text.css" }, text.Links);

                Assert.Equal(new[] { "basic/text/text.js" }, CommonControlHelper1.GetCategories(root, true)[2].Controls[2].Scripts);
                Assert.Empty(CommonControlHelper1.GetCategories(root.CreateSubdirectory("none"), false));
            }
            finally
            {
                root.Delete(true);
            }
        }
    }
}
