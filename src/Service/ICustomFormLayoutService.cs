/*
 * A service contract over the custom form layout data access object, for listing, saving and
 * deleting custom forms.
 */
using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
	public interface ICustomFormLayoutService {
		/// <summary>
		/// 数据访问实例
		/// </summary>
		ICustomFormLayoutDao formDao { get; }

		/// <summary>
		/// Returns the layouts that match the search info, and reports the full match count through
		/// total.
		/// </summary>
		IList<CustomFormLayoutData> GetCustomFormLayoutList(CustomFormLayoutSearchInfo searchInfo, out int total);

		/// <summary>
		/// 自定义窗体保存
		/// </summary>
		int CreateCustomForm(CustormFormDTO formDTO);
		/// <summary>
		/// 自定义窗体删除
		/// </summary>
		bool Delete(string Id);
	}
}
