using MelvoZa.Form.IApi.Domain;
using System.Collections.Generic;

namespace MelvoZa.Form.Core.Api.Model
{
    /// <summary>
    /// Describes one designer control; ControlId ties it to the rendered HTML element, while Id is
    /// its stored key, and the two must not be swapped.
    /// </summary>
    public class ControlModel
    {
        /// <summary>
        /// 控件主键
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 控件html标志
        /// </summary>
        public string ControlId { get; set; }

        /// <summary>
        /// 控件类型
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// 控件名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 控件属性名称
        /// </summary>
        public string FiledName { get; set; }

        /// <summary>
        /// 属性1
        /// </summary>
        public string ControlValue1 { get; set; }

        /// <summary>
        /// 属性2
        /// </summary>
        public string ControlValue2 { get; set; }

        /// <summary>
        /// 控件属性设置列表
        /// </summary>
        public IList<PropertyInfo> Setting { get; set; }
    }
}
