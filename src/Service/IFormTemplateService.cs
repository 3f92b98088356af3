using System.Collections.Generic;
using MelvoZa.Dto.Org;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
	/// <summary>
	/// Form templates form a tree of categories; template files are stored and listed separately.
	/// </summary>
	public interface IFormTemplateService {
		/// <summary>
		/// 数据访问实例
		/// </summary>
		IFormTemplateDao FormTemplateDao { get; }

		/// <summary>
		/// 创建表单模板
		/// </summary>
		/// <param name="user">登录用户信息</param>
		/// <param name="createInfo">模板信息</param>
		/// <returns>创建好的表单模板信息</returns>
		FormTemplateInfo Create(UserInfo user, FormTemplateInfo createInfo);
		/// <summary>
		/// 创建模板文件
		/// </summary>
		bool CreateTempalteFile(TemplateFileInfo templateFileInfos);

		/// <summary>
		/// 修改模板名
		/// </summary>
		bool UpdateTempalteFile(string Id, string Template_Name);

		/// <summary>
		/// 查询模板记录
		/// </summary>
		List<TemplateFileData> QueryTempalteFileList(TemplateFileSearchInfo templateFileSearchInfo, out int total);

		/// <summary>
		/// 根据已存在的表单模板参数新创建一个模型
		/// </summary>
		/// <param name="createInfo">模板信息</param>
		/// <returns>创建的表单模板Info</returns>
		FormTemplateInfo CreateExistsModel(FormTemplateInfo createInfo);

		/// <summary>
		/// 删除表单模板
		/// </summary>
		/// <param name="user">登录用户信息</param>
		/// <param name="formTemplateId">模板分组Id</param>
		/// <returns>是否删除成功</returns>
		bool Delete(UserInfo user, string formTemplateId);

		/// <summary>
		/// 获取所有顶级表单模板的子模板分类信息
		/// </summary>
		/// <returns>表单模板列表</returns>
		IList<FormTemplateInfo> GetTopChildrenTemplate();

		/// <summary>
		/// 获取指定分类Id的子模板
		/// </summary>
		/// <param name="parentId">父id</param>
		/// <returns>表单模板列表</returns>
		IList<FormTemplateInfo> GetChildrenFormTemplate(string parentId);

		/// <summary>
		/// 修改表单模板
		/// </summary>
		/// <param name="user">登录用户信息</param>
		/// <param name="updateInfo">修改信息</param>
		/// <returns>模板信息</returns>
		FormTemplateInfo Update(UserInfo user, FormTemplateInfo updateInfo);

		/// <summary>
		/// Source data Trans
		/// </summary>
		/// <param name="templateData">原数据</param>
		/// <param name="origin">Origin</param>
		/// <returns>Trans to data</returns>
		List<Dictionary<string, object>> TempalteDataTrans(List<TemplateFileData> templateData, string origin, string moduleType);

		/// <summary>
		/// 删除模版
		/// </summary>
		bool DeleteFileTempalte(string[] Id);
	}
}
