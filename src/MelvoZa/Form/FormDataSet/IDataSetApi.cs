using System.Collections.Generic;
using Dapper;

namespace MelvoZa.Form.FormDataSet {
	/// <summary>
	/// Runs one configured dataset query through Dapper; parameters come from BuilderParameters.
	/// </summary>
	public interface IDataSetApi {

		/// <summary>
		/// 构建参数列表
		/// </summary>
		SqlMapper.IDynamicParameters BuilderParameters();

		/// <summary>
		/// 执行查询数据集操作
		/// </summary>
		List<dynamic> Query();

		/// <summary>
		/// 执行存储过程查询
		/// </summary>
		List<dynamic> ExecProcedure(out int recordsAffected);

		/// <summary>
		/// 执行新增语句!
		/// </summary>
		int Execute();

	}
}
