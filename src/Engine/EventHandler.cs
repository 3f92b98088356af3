/*
 * Runs an optional per-form server-side hook. When the form names an extension record, the
 * assembly and class it points to are loaded from the web root. Their OnPageLoad method is then
 * called with the form, a context carrying the current user, and the submitted value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.IApi.Service;
using MelvoZa.Form.Core.Helper;

namespace MelvoZa.Form.Core.Engine
{
    public class EventHandler
    {
        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="userId"></param>
        /// <param name="dataPairInfo">[数据元ID]:[值]; 可多组重复</param>
        public void Execute(FormInfo formInfo, string userId, IList<DataPairInfo> dataPairInfo)
        {
            UserInfo user = Utility.CurrentUser;
            // A null, empty or whitespace-only Assembly value means the form has no hook and
            // nothing happens; a missing extension record also returns quietly.
            if (formInfo.Assembly != null && !string.IsNullOrEmpty(formInfo.Assembly.Trim()))
            {
                ExtendData extend = ServiceHelper.Service<ExtendDao>().GetById(formInfo.Assembly);
                if (extend == null) return;
                // The DLL is looked up by the file name from the extension record, under
                // eform/formhandler inside the web root.
                Assembly asm = Assembly.LoadFrom(Path.Combine(Utility.WebRootPath, "eform", "formhandler", extend.AssemblyName));
                object handler = asm.CreateInstance(extend.ClassName);
                MethodInfo method = handler.GetType().GetMethod("OnPageLoad");

                ContextInfo context = new ContextInfo();
                context.UserInfo = user;

                // Arguments are passed by position, so the hook's OnPageLoad has to accept the
                // form, the context and the pair list in this order.
                object[] args = new object[3];
                args[0] = formInfo;
                args[1] = context;
                args[2] = dataPairInfo;
                method.Invoke(handler, args);
            }
        }
    }
}
