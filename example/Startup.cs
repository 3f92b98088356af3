/*
 * Does the one-time, process-wide wiring that lets the form code run outside a web request. It
 * supplies an HTTP context and routes every organisation role to a single OrgDirectory. It also
 * points the Utility identity delegates at the static Token and Language. The lock and the
 * _started flag make repeated Run calls do the work only once, and SignIn can later swap Token to
 * change the current user.
 */
using Microsoft.AspNetCore.Http;
using MelvoZa.Api.Services.Organization;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Mapper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Services;

namespace Example
{
    /// <summary>
    /// The web host's part of the start (design §6): settings folder, request accessor, organisation
    /// services, access control, the identity delegates, the maps and the default groups.
    /// </summary>
    public static class Startup
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Set only after every step has finished, so a Run that throws part-way leaves it false
        /// and the next call starts over.
        /// </summary>
        private static bool _started;

        public static OrgDirectory Directory { get; private set; }
        public static AccessControlModule Access { get; private set; }
        public static HttpContextAccessor Http { get; private set; }
        /// <summary>
        /// The identity delegates read this on every call, so changing it changes the current user
        /// without any rewiring.
        /// </summary>
        public static string Token { get; set; }
        public static string Language { get; set; } = "zh-cn";

        public static void Run()
        {
            lock (_lock)
            {
                if (_started) return;
                System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                // Gives code that reads the request context a context to read, since there is no
                // real request here.
                Http = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
                Code_Expand.HttpContext.Configure(Http);

                Directory = new OrgDirectory();
                OrgServiceManager.UserService = Directory;
                OrgServiceManager.GroupService = Directory;
                OrgServiceManager.PositionService = Directory;
                OrgServiceManager.DepartmentService = Directory;
                OrgServiceManager.AuthenticationService = Directory;
                OrgServiceManager.FunctionService = Directory;
                Access = new AccessControlModule();
                Permission.AccessControl = Access;

                // The delegates read Token and Language when called rather than copying them, so
                // later SignIn calls take effect.
                Utility.GetCurrentUser = () => Directory.GetAuthenticatedUser(Token);
                Utility.GetCurrentUserToken = () => Token;
                Utility.SetCurrentUserToken = value => Token = value;
                Utility.GetCurUserLanguage = () => Language;
                // Signs in before the maps and default groups are set up, so a token is already in
                // place for those steps.
                SignIn("admin");

                AutoMapperConfiguration.Configure();
                ServiceHelper.Service<InitializerService>().InitDefaultGroup();
                _started = true;
            }
        }

        /// <summary>Signs the account in and makes it the current user.</summary>
        public static UserInfo SignIn(string account)
        {
            Token = Directory.SignIn(new AuthenticationInfo { Account = account },
                new AuthenticationClientInfo { IP = "127.0.0.1", ClientType = AuthenticationClientType.Browser, ID = Guid.NewGuid().ToString() });
            return Directory.GetAuthenticatedUser(Token);
        }
    }
}
