using System;
using System.Linq.Expressions;

namespace Lantavex.Base
{
    public interface IComparableByKey<T>
    {
        bool KeyEquals(T other);

        /// <summary>
        /// Returned as an expression tree rather than a delegate, so a query provider can inspect
        /// or translate the key test.
        /// </summary>
        Expression<Func<T, bool>> GetKeyComparer();
    }
}
