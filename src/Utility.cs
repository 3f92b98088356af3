/*
 * Acts as a static hub for the form module. The static constructor creates the process-wide cache
 * managers and string-resource manager once. Current user, token and language come from delegates
 * the host must assign before use. Configuration values are read lazily from
 * FormAppConfig.AppSettings into static fields. Request-bound helpers use HttpContext.Current to
 * detect mobile or WeiXin clients, copy JSSDK query values into cookies and strip those parameters
 * from URLs. Language codes are normalized to zh-tw, ja, en or zh-cn, and that code selects both
 * the XML string provider and the placeholder value in JsCssFormat.
 */
using MelvoZa.Api.Services.Organization;
using MelvoZa.Cache;
using MelvoZa.Common.Cache;
using MelvoZa.Dto.Org;
using MelvoZa.ESProvider.Log;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;
using MelvoZa.Web;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.Extensions.Primitives;
using System.Data.Common;
using MelvoZa.Form.DbProvider;
using MelvoZa.Form.Data;
using System.Text.RegularExpressions;
using HttpContext = Code_Expand.HttpContext;

namespace MelvoZa.Form.Core
{
    public static class Utility
    {
        /// <summary>
        /// Shared by CurrentUserSR and getUserSR; it caches one provider per normalized language
        /// for the process lifetime.
        /// </summary>
        private static XmlStringResouceManagement _edoc2FormResouceManager = null;
        /// <summary>
        /// 表单工作区系统缓存管理器,可以支持缓存方式的扩展，需遵循缓存管理器接口
        /// </summary>
        private static EDoc2CacheManager _formUtilityCacheManager = null;
        /// <summary>
        /// Unlike the other managers, it is constructed with the extra true argument.
        /// </summary>
        private static EDoc2CacheManager _formUtilityLocalCacheManager = null;
        public static EDoc2CacheManager _formFileResourcesDetailCacheManger = null;
        public static EDoc2CacheManager _formFileResourceDataCacheManger = null;

        /// <summary>
        /// Runs once before the first access to any static member. Because of that, every
        /// cache-manager getter below returns an instance that already exists.
        /// </summary>
        static Utility()
        {
            _edoc2FormResouceManager = new XmlStringResouceManagement();
            // The interpolated string has no holes, so the cache name is just the literal
            // converted to upper case.
            _formUtilityCacheManager = new EDoc2CacheManager($"EFormUtilityCacheManager".ToUpper());
            _formUtilityLocalCacheManager = new EDoc2CacheManager($"EFormUtilityLocalCacheManager".ToUpper(), true);
            _formFileResourcesDetailCacheManger = new EDoc2CacheManager("EFormFileResourcesDetailCacheManager");
            _formFileResourceDataCacheManger = new EDoc2CacheManager("EFormFileResourceDataCacheManger");
        }

        /// <summary>
        /// Must be assigned by the host before CurrentUser is read. If it is unassigned, Invoke
        /// throws inside the try block and CurrentUser yields null.
        /// </summary>
        public static Func<UserInfo> GetCurrentUser;
        public static UserInfo CurrentUser
        {
            get
            {
                try
                {
                    var userInfo = GetCurrentUser.Invoke();
                    if (userInfo != null) return userInfo;
                    // Falls back to resolving the user from the current token when the delegate
                    // returns null. Any failure on either path makes the property return null
                    // rather than throw.
                    return OrgServiceManager.AuthenticationService.GetAuthenticatedUser(CurrentUserToken);
                }
                catch
                {
                    return null;
                }
            }
        }
        public static IUserService UserService
        {
            get
            {
                return OrgServiceManager.UserService;
            }
        }


        /// <summary>
        /// Both delegates must be set by the host. CurrentUserToken has no guard, so an unassigned
        /// delegate throws to the caller.
        /// </summary>
        public static Func<string> GetCurrentUserToken;
        public static Action<string> SetCurrentUserToken;
        public static string CurrentUserToken
        {
            get
            {
                return GetCurrentUserToken.Invoke();
            }
            set
            {
                SetCurrentUserToken.Invoke(value);
            }
        }

        public static Func<string> GetCurUserLanguage;
        public static string CurUserLanguage
        {
            get
            {
                try
                {
                    // Any exception from the delegate, including an unassigned one, yields
                    // "zh-cn".
                    return GetCurUserLanguage.Invoke();
                }
                catch
                {
                    return "zh-cn";
                }
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                // The raw code is matched in lower case. For example, "ZH_TW" becomes "zh_tw" and
                // maps to "zh-tw", "JP" maps to "ja", and an unlisted code such as "fr" falls back
                // to "zh-cn".
                var lang = CurUserLanguage.ToLower();
                switch (lang)
                {
                    case "tw":
                    case "zh-tw":
                    case "zh_tw":
                        lang = "zh-tw";
                        break;
                    case "ja":
                    case "jp":
                    case "ja-jp":
                        lang = "ja";
                        break;
                    case "en":
                    case "en-us":
                    case "en_us":
                        lang = "en";
                        break;
                    default:
                        lang = "zh-cn";
                        break;
                }
                return lang;
            }
        }

        private static string _webRootPath = null;
        public static string WebRootPath
        {
            get
            {
                if (string.IsNullOrEmpty(_webRootPath))
                {
                    // Takes the working directory at first access and keeps it. For example,
                    // "/app" gives "/app/wwwroot/", with a trailing separator so callers can
                    // append file names directly.
                    _webRootPath = string.Format("{0}{1}wwwroot{2}", Directory.GetCurrentDirectory(), Path.DirectorySeparatorChar, Path.DirectorySeparatorChar);
                }
                return _webRootPath;
            }
        }

        private static string _formConfigPath = null;
        public static string FormConfigPath
        {
            get
            {
                if (string.IsNullOrEmpty(_formConfigPath))
                {
                    // Built the same way as WebRootPath, giving "<working directory>/_config/".
                    _formConfigPath = string.Format("{0}{1}_config{2}", Directory.GetCurrentDirectory(), Path.DirectorySeparatorChar, Path.DirectorySeparatorChar);
                }
                return _formConfigPath;
            }
        }

        public static string UserHostAddress
        {
            get { return EDoc2Utility.UserHostAddress(); }
        }

        private static AutoLoginInfo autoLoginInfo = null;
        public static AutoLoginInfo AutoLoginInfo
        {
            get
            {
                // The result is computed once per process, including the all-empty "No" result
                // when the setting is missing. Later changes to the setting are not picked up.
                if (autoLoginInfo == null)
                {
                    autoLoginInfo = new AutoLoginInfo();
                    autoLoginInfo.UserAccount = string.Empty;
                    autoLoginInfo.Sign = string.Empty;
                    autoLoginInfo.IsAutoLogin = IsAutoLogin.No;

                    string autoLoginString = FormAppConfig.AppSettings["AutoLogin"];
                    if (!string.IsNullOrEmpty(autoLoginString))
                    {
                        // The setting is a comma-separated "switch,account,sign" list, and missing
                        // trailing parts become empty strings.
                        string[] autoLoginArr = autoLoginString.Split(',');

                        string autoLoginSwitch = autoLoginArr[0];
                        string userAccount = autoLoginArr.Length > 1 ? autoLoginArr[1] : string.Empty;
                        string sign = autoLoginArr.Length > 2 ? autoLoginArr[2] : string.Empty;

                        // For example, "1,user1,s1" enables auto-login with account user1 and sign
                        // s1. "0,user1,s1" and "1" both disable it, the first by its switch and
                        // the second because the account is empty.
                        if (string.IsNullOrEmpty(userAccount) || autoLoginSwitch.Equals("0"))
                        {
                            autoLoginInfo.IsAutoLogin = IsAutoLogin.No;
                        }
                        else
                        {
                            autoLoginInfo.IsAutoLogin = IsAutoLogin.Yes;
                            autoLoginInfo.UserAccount = userAccount;
                            autoLoginInfo.Sign = sign;
                        }
                    }
                }
                return autoLoginInfo;
            }
        }

        private static string _orgRootPath = null;
        public static string OrgRootPath
        {
            get
            {
                // Only a non-blank value is kept, so a missing setting is re-read from
                // configuration on every access until one appears. The other path getters below
                // follow the same pattern.
                if (string.IsNullOrWhiteSpace(_orgRootPath))
                {
                    _orgRootPath = FormAppConfig.AppSettings["OrgRootPath"];
                }
                return _orgRootPath;
            }
        }

        public static string ProcessWeiXinJSSDK(string rawUrl)
        {
            // Query keys are read in lower case, while the cookies are written with the mixed-case
            // names appId and nonceStr.
            string appId = HttpContext.Current.Request.Query["appid"];
            string nonceStr = HttpContext.Current.Request.Query["noncestr"];
            string timestamp = HttpContext.Current.Request.Query["timestamp"];
            string signature = HttpContext.Current.Request.Query["signature"];
            if (!string.IsNullOrWhiteSpace(appId))
            {
                // Each non-blank value replaces its cookie by deleting and then appending it. A
                // blank value leaves any existing cookie untouched.
                HttpContext.Current.Response.Cookies.Delete("appId");
                HttpContext.Current.Response.Cookies.Append("appId", appId);
            }
            if (!string.IsNullOrWhiteSpace(nonceStr))
            {
                HttpContext.Current.Response.Cookies.Delete("nonceStr");
                HttpContext.Current.Response.Cookies.Append("nonceStr", nonceStr);
            }
            if (!string.IsNullOrWhiteSpace(timestamp))
            {
                HttpContext.Current.Response.Cookies.Delete("timestamp");
                HttpContext.Current.Response.Cookies.Append("timestamp", timestamp);
            }
            if (!string.IsNullOrWhiteSpace(signature))
            {
                HttpContext.Current.Response.Cookies.Delete("signature");
                HttpContext.Current.Response.Cookies.Append("signature", signature);
            }
            // The isWeiXin marker is set only when all four values arrive in the same request.
            if (!string.IsNullOrWhiteSpace(appId) && !string.IsNullOrWhiteSpace(nonceStr) && !string.IsNullOrWhiteSpace(timestamp) && !string.IsNullOrWhiteSpace(signature))
            {
                HttpContext.Current.Response.Cookies.Delete("isWeiXin");
                HttpContext.Current.Response.Cookies.Append("isWeiXin", "true");
            }
            // The result drops token as well as the four JSSDK parameters; see GetClearUrl.
            return GetClearUrl(rawUrl);
        }

        private static string _edoc2EformPath = null;
        public static string Edoc2EformPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2EformPath))
                {
                    _edoc2EformPath = FormAppConfig.AppSettings["EformPath"];
                }
                return _edoc2EformPath;
            }
        }

        private static string _edoc2EformVersion = null;
        public static string Edoc2EformVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2EformVersion))
                {
                    _edoc2EformVersion = FormAppConfig.AppSettings["EformVersion"];
                }
                return _edoc2EformVersion;
            }
        }
        private static string _loginPath = null;
        public static string LoginPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_loginPath))
                {
                    _loginPath = FormAppConfig.AppSettings["LoginPath"];
                }
                return _loginPath;
            }
        }

        private static string _selectMemberPath = null;
        public static string SelectMemberPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_selectMemberPath))
                {
                    _selectMemberPath = FormAppConfig.AppSettings["OrganizationPath"];
                }
                return _selectMemberPath;
            }
        }
        private static string _edoc2Path = null;
        public static string Edoc2Path
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2Path))
                {
                    _edoc2Path = FormAppConfig.AppSettings["Edoc2Path"];
                }
                return _edoc2Path;
            }
        }

        private static string _edoc2RootPath = null;
        public static string Edoc2RootPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2RootPath))
                {
                    _edoc2RootPath = FormAppConfig.AppSettings["Edoc2RootPath"];
                }
                return _edoc2RootPath;
            }
        }

        private static string _edoc2ApiPath = null;
        public static string Edoc2ApiPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2ApiPath))
                {
                    _edoc2ApiPath = FormAppConfig.AppSettings["Edoc2ApiPath"];
                }
                return _edoc2ApiPath;
            }
        }

        private static string _edoc2ActivitiPath = null;
        public static string Edoc2ActivitiPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2ActivitiPath))
                {
                    // The configuration key is read exactly as spelled here, so the setting must
                    // use the same spelling.
                    _edoc2ActivitiPath = FormAppConfig.AppSettings["ActivtiExtBaseUrl"];
                }
                return _edoc2ActivitiPath;
            }
        }

        private static string _edoc2ActivitiWebPath = null;
        public static string Edoc2ActivitiWebPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2ActivitiWebPath))
                {
                    _edoc2ActivitiWebPath = FormAppConfig.AppSettings["ActivtiExtBaseWebUrl"];
                }
                return _edoc2ActivitiWebPath;
            }
        }

        static string _edoc2ActivitiVersion = null;
        public static string Edoc2ActivitiVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_edoc2ActivitiVersion))
                {
                    _edoc2ActivitiVersion = FormAppConfig.AppSettings["ActivtiVersion"];
                }
                return _edoc2ActivitiVersion;
            }
        }

        private static string _wfLogUrl = null;
        public static string WfLogUrl
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_wfLogUrl))
                {
                    _wfLogUrl = FormAppConfig.AppSettings["WFLogUrl"];
                }
                return _wfLogUrl;
            }
        }

        private static string _systemVariables = null;
        public static string SystemVariables
        {
            get
            {
                if (string.IsNullOrEmpty(_systemVariables))
                {
                    // The list of category and name pairs is serialized to JSON once, and its
                    // order is preserved in the resulting array.
                    List<object> list = new List<object>();
                    list.Add(new { category = "JS_CurrentTime", name = "System_Var_CurrentDateTime" });
                    list.Add(new { category = "JS_CurrentUserID", name = "System_Var_LoginUserID" });
                    list.Add(new { category = "JS_CurrentUserIdentityId", name = "System_Var_LoginUserIdentityId" });
                    list.Add(new { category = "JS_CurrentUserName", name = "System_Var_LoginUserName" });
                    list.Add(new { category = "JS_CurrentUserDeptID", name = "System_Var_LoginUserDeptID" });
                    list.Add(new { category = "JS_CurrentUserDeptName", name = "System_Var_LoginUserDeptName" });
                    list.Add(new { category = "JS_CurrentUserJobID", name = "System_Var_LoginUserPostID" });
                    list.Add(new { category = "JS_CurrentUserJobName", name = "System_Var_LoginUserPostName" });
                    list.Add(new { category = "JS_CurrentUserAccount", name = "System_Var_LoginUserAccount" });
                    list.Add(new { category = "JS_ParentRecordID", name = "System_Var_MasterRecordId" });
                    _systemVariables = JsonConvert.SerializeObject(list);
                }
                return _systemVariables;
            }
        }

        private static string _JsCssVersion = null;
        public static string JsCssVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_JsCssVersion))
                {
                    _JsCssVersion = FormAppConfig.AppSettings["JsCssVersion"];
                    if (string.IsNullOrWhiteSpace(_JsCssVersion))
                    {
                        // Fallback is the current year and month followed by "001". It is computed
                        // once per process, so it reflects the month when the value was first
                        // read.
                        _JsCssVersion = DateTime.Now.ToString("yyyyMM") + "001";
                    }
                }
                return _JsCssVersion;
            }
        }

        public static string JsCssBundleType
        {
            get
            {
                // Read on every access without caching. A missing value becomes "none", which
                // IsBundleCssJs treats as bundling off.
                var bundleType = FormAppConfig.AppSettings["JsCssBundleType"];
                if (string.IsNullOrEmpty(bundleType))
                {
                    bundleType = "none";
                }
                return bundleType;
            }
        }

        public static bool IsWeiXin
        {
            get
            {
                // Matches "micromessenger" anywhere in the User-Agent, ignoring case. A missing
                // header gives an empty string and therefore false.
                if (HttpContext.Current.Request.Headers["User-Agent"].ToString().ToLower().Trim().IndexOf("micromessenger") != -1)
                {
                    return true;
                }
                return false;
            }
        }

        public static string RepacleRequestString(string strRequest)
        {
            // Tokens are removed in list order with ordinal, case-sensitive matching. "CR" and
            // "LF" are the literal letters, not control characters.
            string[] noRequestStr = { "&", ";", "$", "%", "@", "'", "\"", "<", ">", "(", ")", "+", "CR", "LF", ",", ".", "script", "document", "eval" };
            foreach (var item in noRequestStr)
            {
                // Example: "O'Neil (a.b)" becomes "ONeil ab".
                strRequest = strRequest.Replace(item, "");
            }
            return strRequest;
        }

        public static string GetClearUrl(string url)
        {
            // The first alternative consumes a leading "?name=value&" and keeps the "?". The
            // second removes "?name=value" or "&name=value" elsewhere. So "p?token=1&x=2" gives
            // "p?x=2", "p?x=2&token=1" gives "p?x=2", and "p?token=1" gives "p".
            url = Regex.Replace(url, @"(\?)token=[^&]+&|[\?&]token=[^&]+", "$1");
            url = Regex.Replace(url, @"(\?)appid=[^&]+&|[\?&]appid=[^&]+", "$1");
            url = Regex.Replace(url, @"(\?)timestamp=[^&]+&|[\?&]timestamp=[^&]+", "$1");
            url = Regex.Replace(url, @"(\?)noncestr=[^&]+&|[\?&]noncestr=[^&]+", "$1");
            url = Regex.Replace(url, @"(\?)signature=[^&]+&|[\?&]signature=[^&]+", "$1");
            return url;
        }

        public static string JsCssFormat(string formatText)
        {
            // Placeholders are matched case-sensitively. If a configured value is missing,
            // string.Replace with a null replacement removes the placeholder.
            formatText = formatText.Replace("{edoc2apipath}", Edoc2ApiPath);
            formatText = formatText.Replace("{edoc2path}", Edoc2Path);
            formatText = formatText.Replace("{eformpath}", Edoc2EformPath);
            formatText = formatText.Replace("{curuserlanguage}", CurrentLanguage);
            formatText = formatText.Replace("{curuserlanguageconcise}", CurUserLanguageConcise);
            // Paths ending in .js or .css get "?t=", and anything else is assumed to already have
            // a query string and gets "&t=". For example, "{eformpath}app.js" with EformPath
            // "/eform/" becomes "/eform/app.js?t=" followed by JsCssVersion.
            if (formatText.EndsWith(".js") || formatText.EndsWith(".css"))
            {
                formatText = formatText + "?t=" + JsCssVersion;
            }
            else
            {
                formatText = formatText + "&t=" + JsCssVersion;
            }

            return formatText;
        }

        public static bool IsMobileTerminal
        {
            get
            {
                string userAgent = HttpContext.Current.Request.Headers["User-Agent"].ToString().ToLower().Trim();

                // An empty User-Agent is treated as mobile. Each keyword is matched against the
                // lower-cased header.
                if (userAgent == ""
                    || userAgent.IndexOf("mobile") != -1
                    || userAgent.IndexOf("nokia") != -1
                    || userAgent.IndexOf("samsung") != -1
                    || userAgent.IndexOf("sonyericsson") != -1
                    || userAgent.IndexOf("blackberry") != -1
                    || userAgent.IndexOf("j2me") != -1
                    || userAgent.IndexOf("ucweb") != -1
                    || userAgent.IndexOf("opera mini") != -1
                    || userAgent.IndexOf("android") != -1 //安卓手机
                    || userAgent.IndexOf("iphone") != -1  //苹果手机
                    )
                {
                    return true;
                }

                return false;
            }
        }

        public static bool IsDebugModel
        {
            get
            {
                // Always false, so the debug check in IsBundleCssJs never disables bundling.
                return false;
            }
        }


        /// <summary>
        /// 数据表单缓存管理器
        /// </summary>
        public static EDoc2CacheManager FormCacheManager
        {
            get { return _formUtilityCacheManager; }
        }
        public static EDoc2CacheManager FormLocalCacheManager
        {
            get { return _formUtilityLocalCacheManager; }
        }
        public static EDoc2CacheManager FormFileResourcesDetailCacheManger
        {
            get { return _formFileResourcesDetailCacheManger; }
        }
        public static EDoc2CacheManager FormFileResourceDataCacheManger
        {
            get { return _formFileResourceDataCacheManger; }
        }

        /// <summary>
        /// 缓存节点
        /// </summary>
        public static string CacheModule
        {
            get { return EDoc2CacheManager.CacheModule; }
        }

        /// <summary>
        /// 元数据(属性定义/数据表定义/数据库连接/字段定义)类别Id
        /// </summary>
        public static string MetaDataGroupId
        {
            // Returns the same fixed identifier on every call.
            get { return "52c689db-197d-4fa5-8898-e4b9226d2b8e"; }
        }



        public static string GetProductionType()
        {
            //缺省情况下，获取当前环境产品管理类型
            string productType = Environment.GetEnvironmentVariable("PRODUCTION");
            // A non-blank PRODUCTION environment variable wins; otherwise the product type
            // defaults to "indrive".
            if (!string.IsNullOrWhiteSpace(productType)) return productType;

            return "indrive";
        }

        public static bool IsBundleCssJs
        {
            get
            {
                // Bundling stays off if the debug flag is set, if the bundle type is "none" in any
                // case, or if the request carries isdebug=1. Only when none of these applies is it
                // on.
                if (Utility.IsDebugModel) return false;
                if (Utility.JsCssBundleType.Equals("none", StringComparison.OrdinalIgnoreCase)) return false;
                if (PageHelper.GetFormValue("isdebug", "") == "1") return false;

                return true;
            }
        }

        static string _JsCssTheme = null;
        public static string JsCssTheme
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_JsCssTheme))
                {
                    var productType = GetProductionType();
                    // Lower-cased matching maps "indrive" to gray and "edrms" to techblue, and any
                    // other product to blue. The theme is then cached for the process.
                    switch (productType.ToLower())
                    {
                        case "indrive":
                            _JsCssTheme = "gray";
                            break;
                        case "edrms":
                            _JsCssTheme = "techblue";
                            break;
                        default:
                            _JsCssTheme = "blue";
                            break;
                    }

                }
                return _JsCssTheme;
            }
        }

        #region EncryptDecrypt
        private static string Key
        {
            get
            {
                // The key is the current user's ID encrypted under itself. Data protected with
                // EncryptData therefore decrypts only under the same user. If no user resolves,
                // CurrentUser is null and reading ID throws.
                return Cryptography.EncryptDES(CurrentUser.ID, CurrentUser.ID);
            }
        }

        private static string Key2
        {
            get
            {
                // The key comes from a fixed constant, so it is the same for every user and
                // request.
                return Cryptography.EncryptDES("YOUR_ENCRYPTION_KEY", "YOUR_ENCRYPTION_KEY");
            }
        }

        public static string EncryptData(string data)
        {
            // Must be paired with DecryptData, since EncryptData2 and DecryptData2 use a different
            // key.
            return Cryptography.EncryptDES(data, Key);
        }

        public static string EncryptData2(string data)
        {
            return Cryptography.EncryptDES(data, Key2);
        }

        public static string DecryptData(string data)
        {
            return Cryptography.DecryptDES(data, Key);
        }

        public static string DecryptData2(string data)
        {
            return Cryptography.DecryptDES(data, Key2);
        }
        #endregion

        public static IStringResouceProvider CurrentUserSR
        {
            get
            {
                // May return null when no XML file exists for the normalized language; see
                // XmlStringResouceManagement.GetProvider.
                return _edoc2FormResouceManager.GetProvider(CurrentLanguage);
            }
        }
        public static IStringResouceProvider getUserSR(string lang)
        {
            // The null-conditional lets a null lang reach the default branch and resolve to
            // "zh-cn". The mapping matches CurrentLanguage.
            switch (lang?.ToLower())
            {
                case "tw":
                case "zh-tw":
                case "zh_tw":
                    lang = "zh-tw";
                    break;
                case "ja":
                case "jp":
                case "ja-jp":
                    lang = "ja";
                    break;
                case "en":
                case "en-us":
                case "en_us":
                    lang = "en";
                    break;
                default:
                    lang = "zh-cn";
                    break;
            }
            return _edoc2FormResouceManager.GetProvider(lang);
        }

        public static string CurUserLanguageConcise
        {
            get
            {
                // Returns exactly the same normalized code as CurrentLanguage.
                return CurrentLanguage;
            }
        }
    }
}
