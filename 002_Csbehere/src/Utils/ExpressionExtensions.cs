using System;
using System.Linq.Expressions;

namespace Csbehere.Utils
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// One predicate that holds where either holds, over the first one's parameter, so that EF can translate it.
        /// </summary>
        public static Expression<Func<T, bool>> OrElse<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var rightBody = new ReplaceParameter(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, rightBody), left.Parameters[0]);
        }

        class ReplaceParameter : ExpressionVisitor
        {
            readonly ParameterExpression from;
            readonly ParameterExpression to;

            public ReplaceParameter(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
        }
    }
}
