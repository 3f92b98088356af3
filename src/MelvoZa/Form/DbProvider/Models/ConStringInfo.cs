namespace MelvoZa.Form.DbProvider.Models
{
    /// <summary>
    /// One named connection string of setting.config.
    /// </summary>
    public class ConStringInfo
    {
        public string Key { get; set; }

        public ProviderType ProviderType { get; set; }

        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// The database kind of a connection string (providerName in setting.config).
    /// </summary>
    public enum ProviderType
    {
        Unknown = 0,
        SqlServer,
        Oracle,
        MySql,
        Dm
    }
}
