using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Data
{
    public interface IClipboardDao : IBaseServiceDao<ClipboardTable, ClipboardData>
    {
        IEnumerable<ClipboardData> GetDatas(string userId, int pageType);
    }

    public class ClipboardDao : BaseServiceDao<ClipboardTable, ClipboardData>, IClipboardDao
    {
        /// <summary>
        /// The user's clipboards of the page type: the app platform ("poos") for mobile, the web (no platform)
        /// otherwise.
        /// </summary>
        public IEnumerable<ClipboardData> GetDatas(string userId, int pageType)
        {
            string platform = pageType == (int)PageType.Mobile ? "`Platform` = @poos" : "COALESCE(`Platform`, '') = ''";
            return Query("`CreateId` = @userId AND " + platform, new { userId, poos = "poos" });
        }
    }
}
