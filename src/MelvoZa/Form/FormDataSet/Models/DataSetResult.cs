namespace MelvoZa.Form.FormDataSet.Models
{
    /// <summary>
    /// DataSetResult
    /// </summary>
    public class DataSetResult
    {
        /// <summary>
        /// EffectOfRow
        /// </summary>
        public int EffectOfRow { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// ResultCode
        /// </summary>
        public DataSetApiResultCode ResultCode { get; set; }

        /// <summary>
        /// Msg
        /// </summary>
        public string Msg { get; set; }
    }
}
