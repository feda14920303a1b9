/*
 * An exception whose message is built by string.Format from a format and arguments, keeping the
 * inner exception.
 */
using System;

namespace Mivezo.Provis.Knihovny.EF
{
    public class ZException : Exception
    {
        public ZException(string message)
            : base(message)
        {
        }

        public ZException(Exception innerException, string format, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }
    }
}
