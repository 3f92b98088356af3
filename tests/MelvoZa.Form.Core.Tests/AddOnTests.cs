/*
 * Tests the add-on loader in Extendhelper on a temporary folder tree. Server add-on folders with a
 * config.xml become the ExtendDao rows, and script add-on folders become the JSExtendDao rows.
 * GetServiceResult loads a folder's configured class from a copy of this test assembly and calls
 * its Service method with string parameters. The finally block leaves the registries empty for the
 * other tests of the shared "start" collection.
 */
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    public class EchoPlugin
    {
        public string Service(Dictionary<string, string> param)
        {
            // Joins the parameters as key=value pairs with commas, so {a:1, b:"x y"} gives
            // "a=1,b=x y"; an empty dictionary gives null.
            return param.Count == 0 ? null : string.Join(",", param.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class FailingPlugin
    {
        public string Service(Dictionary<string, string> param)
        {
            throw new InvalidOperationException("plugin failed");
        }
    }

    [Collection("start")]
    public class AddOnTests
    {
        /// <summary>
        /// Creates the subfolder and, unless config is null, a config.xml that wraps the given
        /// elements in an AddOn root; null leaves a folder the scans must skip.
        /// </summary>
        private static DirectoryInfo Folder(DirectoryInfo root, string name, string config)
        {
            var dir = root.CreateSubdirectory(name);
            if (config != null)
                File.WriteAllText(Path.Combine(dir.FullName, "config.xml"), "<?xml version=\"1.0\"?><AddOn>" + config + "</AddOn>");
            return dir;
        }

        [Fact]
        public void AddOnFoldersReplaceTheRegistriesAndPluginsAnswer()
        {
            var root = Directory.CreateTempSubdirectory("addons");
            try
            {
                var server = root.CreateSubdirectory("server");
                var audit = Folder(server, "audit", "<ID>x1</ID><Name>Audit</Name><Assembly><File>plugin.dll</File><Class>"
                    + typeof(EchoPlugin).FullName + "</Class></Assembly>");
                Folder(server, "nothing", null);
                // Copies this test assembly in as plugin.dll, so the Class named in config.xml can
                // be loaded from the add-on folder.
                File.Copy(typeof(EchoPlugin).Assembly.Location, Path.Combine(audit.FullName, "plugin.dll"));

                // Only audit counts, because nothing has no config.xml. AssemblyName is File
                // joined to the folder name with a forward slash.
                var extend = Assert.Single(Extendhelper.GetExtends(server));
                Assert.Equal(new[] { "x1", "Audit", "audit/plugin.dll", typeof(EchoPlugin).FullName }, new[] { extend.Id, extend.Name, extend.AssemblyName, extend.ClassName });
                var row = Assert.Single(ServiceHelper.Service<ExtendDao>().Select());
                Assert.Equal("audit/plugin.dll", row.AssemblyName);

                var scripts = root.CreateSubdirectory("scripts");
                Folder(scripts, "sign", "<ID>j1</ID><Name>Sign</Name><Scripts><Script>sign.js</Script></Scripts>");
                Assert.Equal("sign/sign.js", Assert.Single(Extendhelper.GetJSExtends(scripts)).ScriptsPath);
                Assert.Equal("j1", Assert.Single(ServiceHelper.Service<JSExtendDao>().Select()).Id);

                Assert.Equal("a=1,b=x y", Extendhelper.GetServiceResult(audit, new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }));
                // The null that EchoPlugin returns for no parameters comes back as an empty
                // string.
                Assert.Equal("", Extendhelper.GetServiceResult(audit, new Dictionary<string, string>()));
                File.WriteAllText(Path.Combine(audit.FullName, "config.xml"), "<AddOn><File>plugin.dll</File><Class>" + typeof(FailingPlugin).FullName + "</Class></AddOn>");
                // A config rewritten to name FailingPlugin, whose Service throws, still yields an
                // empty string.
                Assert.Equal("", Extendhelper.GetServiceResult(audit, new Dictionary<string, string>()));
                // A folder without config.xml yields null rather than an empty string.
                Assert.Null(Extendhelper.GetServiceResult(server.CreateSubdirectory("bare"), new Dictionary<string, string>()));
            }
            finally
            {
                // Runs even if an assertion failed: scanning an empty folder clears both
                // registries before the temporary tree is deleted.
                var empty = root.CreateSubdirectory("empty");
                Assert.Empty(Extendhelper.GetExtends(empty));
                Assert.Empty(Extendhelper.GetJSExtends(empty));
                Assert.Empty(ServiceHelper.Service<ExtendDao>().Select());
                root.Delete(true);
            }
        }
    }
}
