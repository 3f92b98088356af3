/*
 * Looks up the column for a property name by using the name as the key into the form setting DAO's
 * ColumnValues. The constructor resolves that DAO once, and MapColumn reads from it.
 */
using MelvoZa.ESProvider.Dto;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    public class FormSettingService : IFormSettingService
    {
        public IFormSettingDao formSettingDao { get; private set; }

        public FormSettingService()
        {
            formSettingDao = ServiceHelper.Service<FormSettingDao>();
        }

        /// <summary>
        /// 获取属性对应字段的函数
        /// </summary>
        public string MapColumn(string propertyName)
        {
            return formSettingDao.ColumnValues[propertyName];
        }
    }

}
