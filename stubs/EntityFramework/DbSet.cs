// Stands in for Entity Framework 5 with its SQL Server provider (no served EF6 provider reaches a database that runs here),
// keeping the data in one JSON file: DbSet and its queries, run by LINQ to objects over the rows saved so far.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Entity
{
	public class DbQuery<T> : IOrderedQueryable<T>
	{
		internal DbQuery(Expression expression) { Expression = expression ?? Expression.Constant(this); }
		public Type ElementType => typeof(T);
		public Expression Expression { get; }
		public IQueryProvider Provider => QueryProvider.Instance;
		public IEnumerator<T> GetEnumerator() => Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	internal interface ISnapshot { IQueryable Snapshot(); }

	public class DbSet<T> : DbQuery<T>, ISnapshot where T : class
	{
		readonly DbContext context;
		internal DbSet(DbContext context) : base(null) { this.context = context; }
		public T Add(T entity) { context.added.Add(entity); return entity; }
		public T Remove(T entity) { if (!context.added.Remove(entity)) context.removed.Add(entity); return entity; }
		public T Find(params object[] keyValues) => context.Find<T>(Convert.ToInt32(keyValues[0]));
		IQueryable ISnapshot.Snapshot() => context.Snapshot<T>().AsQueryable();
	}

	internal class QueryProvider : IQueryProvider
	{
		internal static readonly QueryProvider Instance = new QueryProvider();
		static readonly IQueryProvider linq = new EnumerableQuery<object>(new object[0]);
		public IQueryable<E> CreateQuery<E>(Expression expression) => new DbQuery<E>(expression);
		public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();
		public R Execute<R>(Expression expression) { var e = new Rewriter().Visit(expression); return linq.Execute<R>(e); }
		public object Execute(Expression expression) => throw new NotSupportedException();
	}

	// Puts the saved rows in place of the DbSets and makes member access through a null reference give null, as in SQL.
	internal class Rewriter : ExpressionVisitor
	{
		static Type Lifted(Type t) => t.IsValueType && Nullable.GetUnderlyingType(t) == null ? typeof(Nullable<>).MakeGenericType(t) : t;
		static Expression ToLifted(Expression e) => e.Type == Lifted(e.Type) ? e : Expression.Convert(e, Lifted(e.Type));

		protected override Expression VisitConstant(ConstantExpression node)
		{
			if (!(node.Value is ISnapshot s)) return node;
			var q = s.Snapshot();
			return Expression.Constant(q, typeof(IQueryable<>).MakeGenericType(q.ElementType));
		}

		// Visits e, giving a Nullable<T> instead of a T when e reads a value through a reference that may be null.
		Expression Lift(Expression e)
		{
			if (e is MemberExpression m)
			{
				var o = Visit(m.Expression);
				if (o == null || o.Type.IsValueType || o is ParameterExpression || o is ConstantExpression) return m.Update(o);
				return Expression.Condition(Expression.ReferenceEqual(o, Expression.Constant(null, o.Type)),
					Expression.Constant(null, Lifted(m.Type)), ToLifted(m.Update(o)));
			}
			if (e is UnaryExpression u && u.NodeType == ExpressionType.Convert && u.Method == null)
			{
				var o = Lift(u.Operand);
				return Expression.Convert(o, o.Type == u.Operand.Type ? u.Type : Lifted(u.Type));
			}
			return Visit(e);
		}

		protected override Expression VisitMember(MemberExpression node)
		{
			var e = Lift(node);
			return e.Type == node.Type ? e : Expression.Coalesce(e, Expression.Default(node.Type));
		}

		protected override Expression VisitBinary(BinaryExpression node)
		{
			if (node.NodeType == ExpressionType.Coalesce) return base.VisitBinary(node);
			var l = Lift(node.Left);
			var r = Lift(node.Right);
			if (l.Type == node.Left.Type && r.Type == node.Right.Type) return node.Update(l, null, r);
			var e = Expression.MakeBinary(node.NodeType, ToLifted(l), ToLifted(r), true, node.Method);
			return e.Type == node.Type ? e : Expression.Coalesce(e, Expression.Default(node.Type));
		}
	}
}
