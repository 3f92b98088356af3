using System;

namespace MelvoZa.Form.DbProvider.Exceptions
{
    /// <summary>
    /// The connection string of a key is missing or empty.
    /// </summary>
    public class ConStrException : Exception
    {
        public ConStrException(string message) : base(message)
        {
        }
    }
}
