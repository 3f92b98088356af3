using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
    /// <summary>
    /// Exposes the form setting DAO and the property-to-column map used in queries.
    /// </summary>
    public interface IFormSettingService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IFormSettingDao formSettingDao { get; }
        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);
    }

}
