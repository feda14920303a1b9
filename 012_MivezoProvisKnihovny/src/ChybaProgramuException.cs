using System;
using Mivezo.Provis.Knihovny.EF;

namespace Mivezo.Provis.Knihovny
{
    /// <summary>
    /// Výjimka vyhazovaná při detekování chyby v nastavení nebo programu.
    /// </summary>
    public class ChybaProgramuException : ZException
    {
        /// <summary>
        /// Vytvoří nový objekt výjimky se zadanou zprávou.
        /// </summary>
        public ChybaProgramuException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
        /// <summary>
        /// Vytvoří nový objekt výjimky s výjimkou způsobující aktuální výjimku a se zadanou zprávou
        /// </summary>
        public ChybaProgramuException(Exception innerException, string format, params object[] args) 
            : base(innerException, format, args)
        {
        }
    }
}
