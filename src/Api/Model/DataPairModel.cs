/*
 * A key–value pair as public fields; both start as empty strings, not null.
 */
namespace MelvoZa.Form.Core.Api.Model
{
    public class DataPairModel
    {
        public string Key = string.Empty;

        public string Value = string.Empty;
    }
}
