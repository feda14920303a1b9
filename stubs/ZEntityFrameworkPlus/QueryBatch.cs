// Stands in for Z.EntityFramework.Plus.EF6 (not served here): batch Delete/Update and IncludeOptimized.
// Delete and Update load the matching rows without tracking and delete or change them in a second
// ObjectContext on the same EntityConnection (so inside the caller's transaction), leaving the caller's
// context and its pending changes untouched, as the package's direct SQL does.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Z.EntityFramework.Plus
{
    public static class BatchExtensions
    {
        public static int Delete<T>(this IQueryable<T> query) where T : class
        {
            return Batch(query, (set, entity) => set.DeleteObject(entity));
        }

        /// <summary>updateFactory is a member initialisation (x => new T { a = ..., b = x.c }); its values are read from each row as it was.</summary>
        public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            var assignments = ((MemberInitExpression)updateFactory.Body).Bindings.Cast<MemberAssignment>()
                .Select(b => new
                {
                    Property = (PropertyInfo)b.Member,
                    Value = Expression.Lambda<Func<T, object>>(Expression.Convert(b.Expression, typeof(object)), updateFactory.Parameters).Compile()
                })
                .ToList();
            return Batch(query, (set, entity) =>
            {
                var values = assignments.Select(a => a.Value(entity)).ToList();
                var entry = set.Context.ObjectStateManager.GetObjectStateEntry(entity);
                for (int i = 0; i < assignments.Count; i++)
                {
                    assignments[i].Property.SetValue(entity, values[i]);
                    entry.SetModifiedProperty(assignments[i].Property.Name);
                }
            });
        }

        private static int Batch<T>(IQueryable<T> query, Action<ObjectSet<T>, T> change) where T : class
        {
            var context = QueryContext.Find(query) ?? throw new NotSupportedException("The query is not an Entity Framework query.");
            var proxies = context.ContextOptions.ProxyCreationEnabled;
            context.ContextOptions.ProxyCreationEnabled = false;
            List<T> entities;
            try
            {
                entities = query.AsNoTracking().ToList();
            }
            finally
            {
                context.ContextOptions.ProxyCreationEnabled = proxies;
            }

            using (var batchContext = new ObjectContext((EntityConnection)context.Connection, false))
            {
                batchContext.DefaultContainerName = context.DefaultContainerName;
                var set = batchContext.CreateObjectSet<T>();
                foreach (var entity in entities)
                {
                    set.Attach(entity);
                    change(set, entity);
                }
                batchContext.SaveChanges();
            }
            return entities.Count;
        }

        public static IQueryable<T> IncludeOptimized<T, TChild>(this IQueryable<T> query, Expression<Func<T, TChild>> path) where T : class
        {
            return query.Include(path);
        }
    }

    internal static class QueryContext
    {
        /// <summary>The context of the first ObjectQuery the query's expression holds (a DbSet's expression holds its ObjectQuery).</summary>
        internal static ObjectContext Find(IQueryable query)
        {
            var finder = new Finder();
            finder.Visit(query.Expression);
            return finder.Context;
        }

        private sealed class Finder : ExpressionVisitor
        {
            internal ObjectContext Context;

            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (Context == null && node.Value is ObjectQuery objectQuery)
                    Context = objectQuery.Context;
                return node;
            }
        }
    }
}
