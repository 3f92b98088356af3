/*
 * Declares an interface and its implementing class, both without members.
 */
namespace MelvoZa.Form.Data
{
    public interface IExtendActionDao
    {
    }

    public class ExtendActionDao : IExtendActionDao
    {
    }
}
