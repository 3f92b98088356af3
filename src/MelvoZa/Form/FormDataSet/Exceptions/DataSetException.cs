using System;

namespace MelvoZa.Form.FormDataSet.Exceptions
{
    /// <summary>
    /// 数据集执行异常
    /// </summary>
    public class DataSetException : ApplicationException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message"></param>
        public DataSetException(string message)
            : base(message, null)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public DataSetException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
