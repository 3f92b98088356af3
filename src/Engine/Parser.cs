/*
 * Prepares a form for a user: permission filtering first strips hidden blocks and controls, then
 * the form's optional OnPageLoad hook runs on the filtered form.
 */
using System;
using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Engine
{
    public class Parser
    {
        public static void Parse(FormInfo formInfo, string userId, IList<DataPairInfo> dataPairInfo)
        {
            PermFilter permFilter = new PermFilter();
            permFilter.FilterPerm(formInfo, userId);
            EventHandler handler = new EventHandler();
            handler.Execute(formInfo, userId, dataPairInfo);
        }
    }
}
