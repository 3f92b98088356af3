/*
 * A text and value pair as lower-case public fields; both start as empty strings.
 */
namespace MelvoZa.Form.Core.Api.Model
{
    public class TextValueModel
    {
        public string text = string.Empty;

        public string value = string.Empty;
    }
}
