namespace MelvoZa.Form.FormDataSet.Models {

	/// <summary>
	/// Zero means success and -1 failure; codes from 100 up name the step that failed.
	/// </summary>
	public enum DataSetApiResultCode {
		/// <summary>
		/// 执行成功
		/// </summary>
		ExecSuccess = 0,
		/// <summary>
		/// 执行失败
		/// </summary>
		ExecFailed = -1,
		/// <summary>
		/// 数据集Key为空
		/// </summary>
		KeyIsEmpty = 100,
		/// <summary>
		/// 数据集不存在
		/// </summary>
		DataSetNotExist = 101,
		/// <summary>
		/// 数据源创建失败
		/// </summary>
		ConnectionStringError = 102,
		/// <summary>
		/// 执行脚本不存在
		/// </summary>
		SqlIsEmpty = 103,
		/// <summary>
		/// 执行脚本错误
		/// </summary>
		SqlError = 104,
		/// <summary>
		/// 数据库暂不支持,请联系管理员!
		/// </summary>
		DbNotSupport = 105

	}
}
