/*
 * Keeps one clipboard record per user and platform, going through ClipboardDao, which is resolved
 * once in the constructor. Create and Update build the same ClipboardData from the request and
 * differ only in whether it is inserted or updated. Both return the record mapped back to
 * ClipboardInfo through AutoMapper. Get and Exist read stored rows back by id, or by user and page
 * type.
 */
using System.Linq;
using System.Data.SqlClient;
using MelvoZa.Form.Data;
using MelvoZa.Dto.Org;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    public class ClipboardService : IClipboardService
    {
        /// <summary>
        /// Resolved through ServiceHelper at construction; every method in this class goes through
        /// it.
        /// </summary>
        public IClipboardDao ClipboardDao { get; private set; }

        public ClipboardService()
        {
            ClipboardDao = Helper.ServiceHelper.Service<ClipboardDao>();
        }

        public string MapColumn(string propertyName)
        {
            // Looks up the property name in the DAO's ColumnValues indexer and returns the value
            // stored for it.
            return ClipboardDao.ColumnValues[propertyName];
        }

        public ClipboardInfo Create(UserInfo user, ClipboardInfo clipboardInfo)
        {
            //唯一Id，粘贴板Id对应用户Id，如果传了poos获取的就是app平台的粘贴板，如果没传poos获取的是web端的粘贴板.
            string clipboardId = clipboardInfo.Id;
            // When no id is given, the id is the current user's ID followed by Platform: user "u1"
            // with Platform "app" gives "u1app", and a null Platform concatenates as empty, giving
            // "u1".
            if (string.IsNullOrEmpty(clipboardId)) clipboardId = Utility.CurrentUser.ID + clipboardInfo.Platform;
            // CreateId is filled from Utility.CurrentUser, not from the user argument.
            var model = new ClipboardData
            {
                Id = clipboardId,
                Contents = clipboardInfo.Contents,
                CreateId = Utility.CurrentUser.ID,
                FormGroupId = clipboardInfo.FormGroupId,
                Platform = clipboardInfo.Platform
            };
            ClipboardDao.Insert(model);
            // Maps the model that was just written, so the result holds the id that was computed
            // above.
            return AutoMapper.Mapper.Map<ClipboardData, ClipboardInfo>(model);
        }

        public ClipboardInfo Update(UserInfo user, ClipboardInfo clipboardInfo)
        {
            //唯一Id，粘贴板Id对应用户Id，如果传了poos获取的就是app平台的粘贴板，如果没传poos获取的是web端的粘贴板.
            string clipboardId = clipboardInfo.Id;
            // Derives the id the same way as Create, so an update without an id targets the
            // current user's record for that platform.
            if (string.IsNullOrEmpty(clipboardId)) clipboardId = Utility.CurrentUser.ID + clipboardInfo.Platform;
            var model = new ClipboardData
            {
                Id = clipboardId,
                Contents = clipboardInfo.Contents,
                CreateId = Utility.CurrentUser.ID,
                FormGroupId = clipboardInfo.FormGroupId,
                Platform = clipboardInfo.Platform
            };
            ClipboardDao.Update(model);
            return AutoMapper.Mapper.Map<ClipboardData, ClipboardInfo>(model);
        }

        public ClipboardInfo Get(string clipboardId)
        {
            ClipboardData clipboardData = ClipboardDao.GetById(clipboardId);
            // A missing row gives null rather than an empty mapped object.
            if (clipboardData == null) return null;
            return AutoMapper.Mapper.Map<ClipboardData, ClipboardInfo>(clipboardData);
        }
        public bool Exist(UserInfo user, int pageType)
        {
            // The user argument is dereferenced here, so it must be non-null.
            var data = ClipboardDao.GetDatas(user.ID, pageType);
            // True when the DAO returns at least one row for this user and page type.
            return data.Any();
        }
    }
}
