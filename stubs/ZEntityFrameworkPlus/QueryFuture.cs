// Stands in for Z.EntityFramework.Plus.EF6 (not served here): Future, FutureValue and the Deferred* queries.
// Reading any future of a context runs every future still pending on that context, in the order they were
// made, each as its own query (the package sends them in one round trip; the loaded entities are the same).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Z.EntityFramework.Plus
{
    public static class QueryFutureExtensions
    {
        public static QueryFutureEnumerable<T> Future<T>(this IQueryable<T> query)
        {
            return new QueryFutureEnumerable<T>(query);
        }

        /// <summary>
        /// Only Any, SingleOrDefault and Single with a predicate exist in this stub, while the
        /// package offers many more deferred queries, such as DeferredCount and DeferredFirst.
        /// </summary>
        public static QueryDeferred<bool> DeferredAny<T>(this IQueryable<T> source)
        {
            return new QueryDeferred<bool>(source, Expression.Call(new Func<IQueryable<T>, bool>(Queryable.Any).Method, source.Expression));
        }

        public static QueryDeferred<T> DeferredSingleOrDefault<T>(this IQueryable<T> source)
        {
            return new QueryDeferred<T>(source, Expression.Call(new Func<IQueryable<T>, T>(Queryable.SingleOrDefault).Method, source.Expression));
        }

        public static QueryDeferred<T> DeferredSingle<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate)
        {
            return new QueryDeferred<T>(source, Expression.Call(new Func<IQueryable<T>, Expression<Func<T, bool>>, T>(Queryable.Single).Method, source.Expression, Expression.Quote(predicate)));
        }
    }

    public class QueryFutureEnumerable<T> : IEnumerable<T>
    {
        private readonly IQueryable<T> _query;
        private readonly QueryFutureBatch _batch;
        private List<T> _result;

        internal QueryFutureEnumerable(IQueryable<T> query)
        {
            _query = query;
            _batch = QueryFutureBatch.Enlist(query, Execute);
        }

        private void Execute()
        {
            if (_result == null)
                _result = _query.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (_result == null)
            {
                _batch?.ExecutePending();
                Execute();
            }
            return _result.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class QueryDeferred<TResult>
    {
        internal readonly IQueryable Source;
        private readonly Expression _expression;

        internal QueryDeferred(IQueryable source, Expression expression)
        {
            Source = source;
            _expression = expression;
        }

        /// <summary>
        /// Internal in this stub, so a deferred query runs only through FutureValue, unlike the
        /// package, where Execute is public and runs the query at once.
        /// </summary>
        internal TResult Execute()
        {
            return Source.Provider.Execute<TResult>(_expression);
        }

        public QueryFutureValue<TResult> FutureValue()
        {
            return new QueryFutureValue<TResult>(this);
        }
    }

    public class QueryFutureValue<TResult>
    {
        private readonly QueryDeferred<TResult> _deferred;
        private readonly QueryFutureBatch _batch;
        private bool _hasValue;
        private TResult _value;

        internal QueryFutureValue(QueryDeferred<TResult> deferred)
        {
            _deferred = deferred;
            _batch = QueryFutureBatch.Enlist(deferred.Source, Execute);
        }

        private void Execute()
        {
            if (!_hasValue)
            {
                _value = _deferred.Execute();
                _hasValue = true;
            }
        }

        public TResult Value
        {
            get
            {
                if (!_hasValue)
                {
                    _batch?.ExecutePending();
                    Execute();
                }
                return _value;
            }
        }
    }

    internal sealed class QueryFutureBatch
    {
        private static readonly ConditionalWeakTable<ObjectContext, QueryFutureBatch> Batches = new ConditionalWeakTable<ObjectContext, QueryFutureBatch>();
        private readonly Queue<Action> _pending = new Queue<Action>();

        /// <summary>Null when no EF context stands behind the query; such a future runs alone when read.</summary>
        internal static QueryFutureBatch Enlist(IQueryable query, Action execute)
        {
            var context = QueryContext.Find(query);
            if (context == null)
                return null;
            var batch = Batches.GetOrCreateValue(context);
            batch._pending.Enqueue(execute);
            return batch;
        }

        internal void ExecutePending()
        {
            while (_pending.Count > 0)
                _pending.Dequeue()();
        }
    }
}
