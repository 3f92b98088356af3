namespace MelvoZa.Form.Core.Helper
{
    /// <summary>
    /// 结果状态
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// 已经存在
        /// </summary>
        KeyExisted,

        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// 错误
        /// </summary>
        Failure,
    }
}
