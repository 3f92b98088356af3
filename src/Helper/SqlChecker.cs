using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Helper
{
    public class SqlChecker
    {
    }
}
