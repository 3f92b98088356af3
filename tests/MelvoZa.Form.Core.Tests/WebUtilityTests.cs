/*
 * Tests the web utility helpers: template paths, URL cleaning, request sniffing, cookie writing,
 * encryption and text formatting. OnRequest installs a fresh DefaultHttpContext with a given
 * User-Agent and query string into Startup.Http, runs the reader, and restores the previous
 * context afterwards.
 */
using Example;
using MelvoZa.Web;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class WebUtilityTests
    {
        /// <summary>
        /// The finally block puts back the saved context so later tests see their own request.
        /// </summary>
        private static T OnRequest<T>(string userAgent, string query, Func<HttpContext, T> read)
        {
            var saved = Startup.Http.HttpContext;
            var context = new DefaultHttpContext();
            context.Request.Headers["User-Agent"] = userAgent;
            context.Request.QueryString = new QueryString(query);
            Startup.Http.HttpContext = context;
            try { return read(context); }
            finally { Startup.Http.HttpContext = saved; }
        }

        [Fact]
        public void PathsAndIncludeUrlsComeFromTheSettings()
        {
            // The placeholder is replaced by the configured path, and "t=1" is appended.
            Assert.Equal("/eform/a.css?t=1", Utility.JsCssFormat("{eformpath}/a.css"));
            Startup.Language = "en-us";
            // "{curuserlanguage}" becomes "en" from "en-us"; the finally block restores "zh-cn"
            // for other tests.
            try { Assert.Equal("/api/lang?l=en&t=1", Utility.JsCssFormat("{edoc2apipath}/lang?l={curuserlanguage}")); }
            finally { Startup.Language = "zh-cn"; }

            // The token, noncestr, signature and appid parameters are removed wherever they
            // appear, and x=1 is kept.
            Assert.Equal("/p?x=1", Utility.GetClearUrl("/p?x=1&token=abc&noncestr=n&signature=s"));
            Assert.Equal("/p?x=1", Utility.GetClearUrl("/p?token=abc&appid=a&x=1"));
            // "<script>", the quote, the parentheses and the semicolon are all stripped, which
            // leaves "abc".
            Assert.Equal("abc", Utility.RepacleRequestString("a<script>b'(c);"));
        }

        [Fact]
        public void RequestsAreRecognisedAndWeiXinParametersBecomeCookies()
        {
            Assert.True(OnRequest("Mozilla/5.0 (iPhone) MicroMessenger/8.0", "", c => Utility.IsMobileTerminal && Utility.IsWeiXin));
            Assert.False(OnRequest("Mozilla/5.0 (Windows NT 10.0) Chrome/120", "", c => Utility.IsMobileTerminal || Utility.IsWeiXin));
            // An empty User-Agent is treated as mobile.
            Assert.True(OnRequest("", "", c => Utility.IsMobileTerminal));

            var cookies = OnRequest("x", "?appid=a1&noncestr=n1&timestamp=t1&signature=s1", c =>
            {
                // The query parameters are removed from the URL and written out as cookies.
                Assert.Equal("/form?id=1", Utility.ProcessWeiXinJSSDK("/form?id=1&appid=a1&noncestr=n1&timestamp=t1&signature=s1"));
                return string.Join(";", c.Response.Headers["Set-Cookie"]);
            });
            foreach (var cookie in new[] { "appId=a1", "nonceStr=n1", "timestamp=t1", "signature=s1", "isWeiXin=true" })
                Assert.Contains(cookie, cookies);
            // With only appid present, no isWeiXin cookie is set.
            Assert.DoesNotContain("isWeiXin", OnRequest("x", "?appid=a1", c => { Utility.ProcessWeiXinJSSDK("/f"); return string.Join(";", c.Response.Headers["Set-Cookie"]); }));
        }

        [Fact]
        public void EncryptionRoundTripsAndTextHelpers()
        {
            Startup.SignIn("admin");
            var secret = Utility.EncryptData("payload 1");
            Assert.NotEqual("payload 1", secret);
            Assert.Equal("payload 1", Utility.DecryptData(secret));
            Assert.Equal("payload 2", Utility.DecryptData2(Utility.EncryptData2("payload 2")));
            // The two schemes give different ciphertext for the same text.
            Assert.NotEqual(secret, Utility.EncryptData2("payload 1"));

            Assert.Equal(new[] { "500B", "1.5Kb", "1Mb", "3Gb", "2Tb" },
                new long[] { 500, 1536, 1 << 20, 3L << 30, 2L << 40 }.Select(PluginCommon.GetFileSizeByBSize));

            var end = new DateTime(2024, 3, 31, 12, 0, 0);
            Assert.Equal(new[] { "刚刚", "45秒前", "1分钟前", "5分钟前", "1小时前", "3小时前", "1天前", "5天前", "2024年02月20日", "2024年04月01日" },
                new[] { 10.0, 45.8, 90, 300, 3600, 3 * 3600, 36 * 3600, 5 * 86400, 40 * 86400, -86400 }
                    .Select(s => PluginCommon.GetDateInterval(end.AddSeconds(-s), end)));

            Assert.True(PluginCommon.ChedkExtNameExists(".docx"));
            // Neither the uppercase ".PDF" nor the dotless "pdf" is accepted.
            Assert.False(PluginCommon.ChedkExtNameExists(".PDF"));
            Assert.False(PluginCommon.ChedkExtNameExists("pdf"));
        }
    }
}
