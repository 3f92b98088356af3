using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// Operation logs for forms; the overloads cover inserts, updates, deletes, raw SQL runs and
    /// structure changes.
    /// </summary>
    public interface IOperationLogService
    {

        /// <summary>
        /// 创建表单维护历史日志
        /// </summary>
        /// <param name="formInfo">表单信息</param>
        /// <param name="tableName">表名</param>
        void Create(FormInfo formInfo, string tableName);

        /// <summary>
        /// 创建表单维护日志
        /// </summary>
        /// <param name="formInfo">表单信息</param>
        /// <param name="recordId">记录主键</param>
        /// <param name="sqlScript">脚本</param>
        void Create(FormInfo formInfo, string recordId, string sqlScript);

        /// <summary>
        /// 创建表单详细操作日志
        /// </summary>
        /// <param name="createInfo">表单详细操作日志</param>
        void Create(OperationLogInfo createInfo);

        /// <summary>
        /// 创建表单操作日志
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordId">数据记录Id</param>
        /// <param name="insertValueDic">插入的数据</param>
        void Create(string formId, string recordId, Dictionary<string, string> insertValueDic);

        /// <summary>
        /// 创建表单操作日志
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordId">数据记录Id</param>
        /// <param name="beforeValue">修改前数据收集json格式</param>
        /// <param name="updateValueDic">修改的数据</param>
        void Create(string formId, string recordId, string beforeValue, Dictionary<string, string> updateValueDic);

        /// <summary>
        /// 创建表单操作日志
        /// </summary>
        /// <param name="formId">表单id</param>
        /// <param name="recordId">数据记录Id</param>
        /// <param name="incId">自增主键id</param>
        /// <param name="type">操作类型</param>
        /// <param name="sqlScript">执行sql</param>
        void Create(string formId, string recordId, string incId, OperationType type, string sqlScript = "");

        /// <summary>
        /// 创建表单操作日志
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordIds">数据记录Id集合</param>
        /// <param name="waitDeleteValueDicList">待删除的数据集合</param>
        void Create(string formId, string[] recordIds, List<Dictionary<string, string>> waitDeleteValueDicList);

        /// <summary>
        /// 删除表单操作日志
        /// </summary>
        /// <param name="logId">表单操作日志Id</param>
        /// <returns>表单操作日志</returns>
        bool Delete(string logId);

        /// <summary>
        /// 获取表单操作日志
        /// </summary>
        /// <param name="logId">表单操作日志Id</param>
        /// <returns>表单操作日志</returns>
        OperationLogInfo Get(string logId);

        /// <summary>
        /// 获取表单操作日志
        /// </summary>
        /// <returns>表单操作日志列表</returns>
        IList<OperationLogInfo> GetLogs();

        /// <summary>
        /// 修改表单操作日志
        /// </summary>
        /// <param name="updateInfo">修改信息</param>
        /// <returns>表单操作日志</returns>
        bool Update(OperationLogInfo updateInfo);
    }

}
