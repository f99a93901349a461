// Part of the ASP.NET Identity stand-in (not served): the IQueryable behind UserManager.Users and
// RoleManager.Roles. Each execution loads the rows afresh and runs the query as LINQ to objects; it is
// an EF6 async source too, so the project's ToListAsync calls work. Include is left to EF6, which
// does nothing on such a source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    internal sealed class StoreQueryable<T> : IOrderedQueryable<T>, IDbAsyncEnumerable<T>
    {
        internal StoreQueryable(Func<IEnumerable> load)
        {
            Expression = Expression.Constant(this);
            Provider = new StoreQueryProvider(load, this, typeof(T));
        }

        internal StoreQueryable(StoreQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression;
        }

        public Type ElementType => typeof(T);

        public Expression Expression { get; }

        public IQueryProvider Provider { get; }

        public IEnumerator<T> GetEnumerator()
        {
            return ((StoreQueryProvider)Provider).Enumerate<T>(Expression);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IDbAsyncEnumerator<T> GetAsyncEnumerator()
        {
            return new AsyncEnumerator(GetEnumerator());
        }

        IDbAsyncEnumerator IDbAsyncEnumerable.GetAsyncEnumerator()
        {
            return GetAsyncEnumerator();
        }

        private sealed class AsyncEnumerator : IDbAsyncEnumerator<T>
        {
            private readonly IEnumerator<T> _inner;

            public AsyncEnumerator(IEnumerator<T> inner)
            {
                _inner = inner;
            }

            public T Current => _inner.Current;

            object IDbAsyncEnumerator.Current => _inner.Current;

            /// <summary>
            /// The token is ignored and the rows load synchronously, unlike EF6, whose async
            /// queries honour cancellation.
            /// </summary>
            public Task<bool> MoveNextAsync(CancellationToken cancellationToken)
            {
                return Task.FromResult(_inner.MoveNext());
            }

            public void Dispose()
            {
                _inner.Dispose();
            }
        }
    }

    internal sealed class StoreQueryProvider : IQueryProvider, IDbAsyncQueryProvider
    {
        private readonly Func<IEnumerable> _load;
        private readonly object _root;
        private readonly Type _rootType;

        internal StoreQueryProvider(Func<IEnumerable> load, object root, Type rootType)
        {
            _load = load;
            _root = root;
            _rootType = rootType;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(StoreQueryable<>).MakeGenericType(elementType),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { this, expression }, null);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new StoreQueryable<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            IQueryable source = Load();
            return source.Provider.Execute(Rewrite(expression, source));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            IQueryable source = Load();
            return source.Provider.Execute<TResult>(Rewrite(expression, source));
        }

        /// <summary>
        /// Ignores the token as MoveNextAsync does, so a cancelled request still runs the whole
        /// query.
        /// </summary>
        public Task<object> ExecuteAsync(Expression expression, CancellationToken cancellationToken)
        {
            return Task.FromResult(Execute(expression));
        }

        public Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken)
        {
            return Task.FromResult(Execute<TResult>(expression));
        }

        internal IEnumerator<TElement> Enumerate<TElement>(Expression expression)
        {
            IQueryable source = Load();
            return source.Provider.CreateQuery<TElement>(Rewrite(expression, source)).GetEnumerator();
        }

        /// <summary>
        /// A Where on strings runs in .NET with C#'s case-sensitive ==. EF6 sends it to the
        /// database, where the column's collation decides.
        /// </summary>
        private IQueryable Load()
        {
            return Queryable.AsQueryable(_load());
        }

        private Expression Rewrite(Expression expression, IQueryable source)
        {
            return new RootReplacer(_root, Expression.Constant(source, typeof(IQueryable<>).MakeGenericType(_rootType)))
                .Visit(expression);
        }

        private sealed class RootReplacer : ExpressionVisitor
        {
            private readonly object _root;
            private readonly Expression _replacement;

            public RootReplacer(object root, Expression replacement)
            {
                _root = root;
                _replacement = replacement;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                return ReferenceEquals(node.Value, _root) ? _replacement : node;
            }
        }
    }
}
