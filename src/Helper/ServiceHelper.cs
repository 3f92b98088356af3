/*
 * Gives static access to the form, group, template, setting, attachment and operation-log services
 * by resolving them from the IoC container. Every property read calls Service<T> again, so whether
 * callers share an instance depends on how the container registers each type.
 */
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Helper
{
    public class ServiceHelper
    {
        /// <summary>
        /// 返回一个具体类型的对象
        /// </summary>
        /// <typeparam name="T">该对象的类型</typeparam>
        /// <returns>返回所请求类型的对象</returns>
        public static T Service<T>() where T : class
        {
            // Resolution goes straight to Common.Ioc.ObjectContainer; the class constraint only
            // limits T to reference types, and what happens for an unregistered type is up to the
            // container.
            return Common.Ioc.ObjectContainer.Resolve<T>();
        }

        #region 属性

        /// <summary>
        /// 表单分组服务对象
        /// </summary>
        public static Service.FormGroupService FormGroupService { get => Service<Service.FormGroupService>(); }

        /// <summary>
        /// 表单模板服务对象
        /// </summary>
        public static Service.FormTemplateService FormTemplateService { get => Service<Service.FormTemplateService>(); }

        /// <summary>
        /// 表单服务对象
        /// </summary>
        public static Service.FormService FormService { get => Service<Service.FormService>(); }

        /// <summary>
        /// 表单设置服务对象
        /// </summary>
        public static Service.FormSettingService FormSettingService { get => Service<Service.FormSettingService>(); }

        /// <summary>
        /// 附件服务对象
        /// </summary>
        public static Service.AttachmentService AttachmentService { get => Service<Service.AttachmentService>(); }

        /// <summary>
        /// 操作日志服务对象
        /// </summary>
        public static Service.OperationLogService OperationLogService { get => Service<Service.OperationLogService>(); }

        #endregion
    }
}
