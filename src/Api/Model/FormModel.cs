using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Api.Model
{
    /// <summary>
    /// Plain transfer model for one form; every field is a string except FormVer (an int) and
    /// DataSourceType (an enum), so dates and ids arrive unparsed.
    /// </summary>
    public class FormModel
    {
        /// <summary>
        /// 表单分类ID
        /// </summary>
        public string Id { get; set; }


        /// <summary>
        ///  表单名称
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 表单说明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///  表单版本
        /// </summary>
        public int FormVer { get; set; }


        /// <summary>
        /// 最大设定ID
        /// </summary>
        public string FormSettingId { get; set; }


        /// <summary>
        ///  表单关联分类
        /// </summary>
        public string GroupId { get; set; }


        /// <summary>
        ///  关联数据库连接
        /// </summary>
        public string ConnStringKey { get; set; }


        /// <summary>
        ///  数据来源类型
        /// </summary>
        public DataSourceType DataSourceType { get; set; }


        /// <summary>
        ///  关联表单名
        /// </summary>
        public string TableName { get; set; }


        /// <summary>
        ///  关联字段名格式{主键}-{时间类型}-{日期格式}
        /// </summary>
        public string PrimaryKey { get; set; }


        /// <summary>
        ///  创建者
        /// </summary>
        public string Creator { get; set; }


        /// <summary>
        ///  创建时间
        /// </summary>
        public string CreateTime { get; set; }


    }
}
