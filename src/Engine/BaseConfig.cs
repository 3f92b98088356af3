/*
 * Lazily creates one shared object whose list describes the five columns every form table gets.
 * These are a non-null 50-character string primary key Id, plus indexed, non-null creation and
 * modification timestamps and creator and updater ids.
 */
using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Engine
{
    public class BaseConfig
    {
        /// <summary>
        /// Filled once in the private constructor; the getter returns this same list object, so a
        /// caller that adds or removes items changes it for every later caller.
        /// </summary>
        private List<DataFieldInfo> defaultTableFields;
        public List<DataFieldInfo> DefaultTableFields
        {
            get { return defaultTableFields; }
        }

        private static BaseConfig _instance;

        private BaseConfig()
        {
            defaultTableFields = new List<DataFieldInfo>();
            defaultTableFields.Add(new DataFieldInfo() { Name = "Id", Length = 50, Type = "string", IsPrimaryKey = true, NotNull = true });
            defaultTableFields.Add(new DataFieldInfo() { Name = "createTime", Type = "datetime", IsCreateIndex = true, NotNull = true });//每个表单相同的创建时间字段名称固定
            defaultTableFields.Add(new DataFieldInfo() { Name = "modifiedTime", Type = "datetime", IsCreateIndex = true, NotNull = true });//每个表单相同的修改时间字段名称固定
            defaultTableFields.Add(new DataFieldInfo() { Name = "createId", Length = 50, Type = "string", IsCreateIndex = true, NotNull = true });//每个表单相同的创建人字段名称固定
            defaultTableFields.Add(new DataFieldInfo() { Name = "updateId", Length = 50, Type = "string", IsCreateIndex = true, NotNull = true });//每个表单相同的更新人字段名称固定
        }

        public static BaseConfig Instance
        {
            get
            {
                // Created on first access; later reads reuse the stored object instead of building
                // the field list again.
                if (_instance == null)
                {
                    _instance = new BaseConfig();
                }

                return _instance;
            }
        }

    }
}
