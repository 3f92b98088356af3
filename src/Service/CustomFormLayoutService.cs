/*
 * Handles custom form layout records through a DAO resolved in the constructor. It lists layouts a
 * page at a time: a PagingContext carries the page size and index into the DAO and carries the
 * total count back. It copies a DTO into a data record for insertion, and it deletes records from
 * a comma-separated id string.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using MelvoZa.Form.Data;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    public class CustomFormLayoutService: ICustomFormLayoutService
    {
        public ICustomFormLayoutDao formDao { get; private set; }
        public  CustomFormLayoutService()
        {
            this.formDao = ServiceHelper.Service<CustomFormLayoutDao>();
        }
    
   
       /// <summary>
       ///根据条件获取所有表单
       /// </summary>
       /// <param name="searchInfo"></param>
       /// <returns></returns>
        public IList<CustomFormLayoutData> GetCustomFormLayoutList(CustomFormLayoutSearchInfo searchInfo, out int total)
        {
            // Stays 0 on every path that does not reach the copy from pagingContext below.
            total = 0;
            // A null searchInfo skips the query and returns an empty list.
            if (searchInfo != null)
            {
                PagingContext pagingContext = new PagingContext() { PageSize = searchInfo.PageSize, PageIndex = searchInfo.PageIndex };
                var cusTableLayoutList = formDao.GetCustomFormLayoutList(searchInfo.LayoutName, searchInfo.Sort, searchInfo.Order, pagingContext);
                if (cusTableLayoutList.Any())
                {
                    // The total is read from the paging context after the query, and only when the
                    // page has rows, so an empty page reports 0.
                    total = pagingContext.TotalCount;
                    return cusTableLayoutList.ToList();
                }
            }
            return new List<CustomFormLayoutData>();

        }

        /// <summary>
        /// Copies the DTO field by field and returns whatever int the DAO's Insert returns.
        /// </summary>
        public  int CreateCustomForm(CustormFormDTO formDTO)
        {
            CustomFormLayoutData customData = new CustomFormLayoutData();
            customData.Id = formDTO.Id;
            customData.CreatorId = formDTO.CreatorId;
            customData.ModifierId = formDTO.ModifierId;
            customData.LayoutName = formDTO.LayoutName;
            customData.LayoutCode = formDTO.LayoutCode;
            customData.CreateTime = formDTO.CreateTime;
            customData.ModifiedTime = formDTO.ModifiedTime;
            customData.Remarks = formDTO.Remarks;
            return formDao.Insert(customData);

        }

        public bool Delete(string Id)
        {
            // Only the empty string returns false.
            if (Id != "")
            {
                // "a,b" gives two ids, and each is loaded and then deleted in order. Empty
                // segments such as the middle of "a,,b" are passed to the DAO as empty ids.
                var ids = Id.Split(',');
                for (var i = 0; i < ids.Length; i++)
                {
                    var rowid = ids[i];

                    var model = formDao.GetDataById(rowid);
                    formDao.Delete(model);
                }
                // Returns true once the loop ends; the results of the DAO calls are not checked.
                return true;
            }
            return false;
        }
    }
}
