// Stands in for Entity Framework 5 with its SQL Server provider (no served EF6 provider reaches a database that runs here),
// keeping the data in one JSON file: the context, its change tracking and SaveChanges.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;

namespace System.Data
{
	public enum EntityState { Detached = 1, Unchanged = 2, Added = 4, Deleted = 8, Modified = 16 }
}

namespace System.Data.Entity
{
	public class DbContext : IDisposable
	{
		class Model
		{
			internal readonly Dictionary<Type, string> Sec = new Dictionary<Type, string>();
			internal readonly Dictionary<Type, PropertyInfo[]> Props = new Dictionary<Type, PropertyInfo[]>();
			internal readonly PropertyInfo[] Sets;
			internal Model(Type ctx)
			{
				Sets = ctx.GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)).ToArray();
				foreach (var p in Sets) Sec[p.PropertyType.GetGenericArguments()[0]] = p.Name;
				foreach (var t in Sec.Keys) Props[t] = t.GetProperties().Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null
					&& !p.IsDefined(typeof(NotMappedAttribute)) && (Sec.ContainsKey(p.PropertyType) || IsScalar(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType))).ToArray();
			}
			static bool IsScalar(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
		}

		class RefEq : IEqualityComparer<object>
		{
			internal static readonly RefEq I = new RefEq();
			public new bool Equals(object a, object b) => ReferenceEquals(a, b);
			public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
		}

		static readonly Dictionary<Type, Model> models = new Dictionary<Type, Model>();
		readonly Model model;
		internal readonly Store store;
		readonly Dictionary<object, JObject> tracked = new Dictionary<object, JObject>(RefEq.I);
		readonly Dictionary<string, Dictionary<int, object>> ids = new Dictionary<string, Dictionary<int, object>>();
		internal readonly List<object> added = new List<object>();
		internal readonly HashSet<object> removed = new HashSet<object>(RefEq.I);

		public DbContextConfiguration Configuration { get; } = new DbContextConfiguration();

		public DbContext(string nameOrConnectionString)
		{
			var name = nameOrConnectionString.StartsWith("name=") ? nameOrConnectionString.Substring(5) : nameOrConnectionString;
			var cs = ConfigurationManager.ConnectionStrings[name]?.ConnectionString ?? nameOrConnectionString;
			var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string
				?? (HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/App_Data") : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"));
			store = Store.For(Path.GetFullPath(cs.Replace("|DataDirectory|", dir.TrimEnd('/', '\\') + Path.DirectorySeparatorChar)));
			lock (models)
				if (!models.TryGetValue(GetType(), out model)) models[GetType()] = model = new Model(GetType());
			foreach (var p in model.Sets)
				p.SetValue(this, Activator.CreateInstance(p.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null));
		}

		public DbEntityEntry<T> Entry<T>(T entity) where T : class => entity == null ? throw new ArgumentNullException(nameof(entity)) : new DbEntityEntry<T>(this, entity);

		// Forgets what this context read and tracks; the rows stay in the store.
		public void Dispose()
		{
			// Nothing marks this context as disposed, so it stays usable afterwards, unlike Entity
			// Framework, which throws InvalidOperationException when a disposed context is used.
			tracked.Clear();
			ids.Clear();
			added.Clear();
			removed.Clear();
		}

		static int Id(object e) => (int)e.GetType().GetProperty("ID").GetValue(e);

		Dictionary<int, object> Ids(string sec)
		{
			if (!ids.TryGetValue(sec, out var d)) ids[sec] = d = new Dictionary<int, object>();
			return d;
		}

		IEnumerable<PropertyInfo> Refs(Type t) => model.Props[t].Where(p => model.Sec.ContainsKey(p.PropertyType));

		JObject ToRow(object e)
		{
			var o = new JObject();
			foreach (var p in model.Props[e.GetType()])
			{
				var v = p.GetValue(e);
				o[p.Name] = v == null ? JValue.CreateNull() : model.Sec.ContainsKey(p.PropertyType) ? new JValue(Id(v))
					: v is DateTime d ? new JValue(d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)) : JToken.FromObject(v);
			}
			return o;
		}

		// Under the store's lock: this context's instance of a row (materialized on first use), null when absent.
		object Get(Type t, int id)
		{
			var sec = model.Sec[t];
			if (Ids(sec).TryGetValue(id, out var e)) return e;
			if (!store.Rows(sec).TryGetValue(id, out var row)) return null;
			e = Activator.CreateInstance(t);
			Ids(sec)[id] = e;
			foreach (var p in model.Props[t])
			{
				var v = row[p.Name];
				if (v == null || v.Type == JTokenType.Null) continue;
				p.SetValue(e, model.Sec.ContainsKey(p.PropertyType) ? Get(p.PropertyType, (int)v) : v.ToObject(p.PropertyType));
			}
			tracked[e] = ToRow(e);
			return e;
		}

		internal List<T> Snapshot<T>()
		{
			lock (store)
			{
				store.Fresh();
				return store.Rows(model.Sec[typeof(T)]).Keys.Select(id => (T)Get(typeof(T), id)).ToList();
			}
		}

		internal T Find<T>(int id)
		{
			lock (store)
			{
				store.Fresh();
				return (T)Get(typeof(T), id);
			}
		}

		internal EntityState StateOf(object e) => added.Contains(e) ? EntityState.Added : removed.Contains(e) ? EntityState.Deleted
			: !tracked.TryGetValue(e, out var s) ? EntityState.Detached : JToken.DeepEquals(s, ToRow(e)) ? EntityState.Unchanged : EntityState.Modified;

		public int SaveChanges()
		{
			lock (store)
			{
				store.Fresh();
				int n = 0;
				var ins = new HashSet<object>(added, RefEq.I);
				var queue = new Queue<object>(added.Concat(tracked.Keys));
				while (queue.Count > 0)
				{
					var e = queue.Dequeue();
					foreach (var p in Refs(e.GetType()))
					{
						var v = p.GetValue(e);
						if (v != null && !tracked.ContainsKey(v) && Id(v) == 0 && ins.Add(v)) queue.Enqueue(v);
					}
				}
				foreach (var e in ins)
				{
					var rows = store.Rows(model.Sec[e.GetType()]);
					var id = rows.Count == 0 ? 1 : rows.Keys.Max() + 1;
					e.GetType().GetProperty("ID").SetValue(e, id);
					rows[id] = null;
					Ids(model.Sec[e.GetType()])[id] = e;
				}
				foreach (var e in ins)
				{
					store.Rows(model.Sec[e.GetType()])[Id(e)] = ToRow(e);
					tracked[e] = ToRow(e);
					n++;
				}
				foreach (var e in tracked.Keys.ToList())
				{
					var rows = store.Rows(model.Sec[e.GetType()]);
					var row = ToRow(e);
					if (ins.Contains(e) || removed.Contains(e) || JToken.DeepEquals(row, tracked[e]) || !rows.ContainsKey(Id(e))) continue;
					rows[Id(e)] = (JObject)row.DeepClone();
					tracked[e] = row;
					n++;
				}
				var dead = new List<KeyValuePair<string, int>>();
				Action<string, int> delete = (sec, id) => { if (store.Rows(sec).Remove(id)) dead.Add(new KeyValuePair<string, int>(sec, id)); };
				foreach (var e in removed) delete(model.Sec[e.GetType()], Id(e));
				for (int i = 0; i < dead.Count; i++)
					foreach (var t in model.Sec.Keys)
						foreach (var p in Refs(t).Where(r => model.Sec[r.PropertyType] == dead[i].Key))
							foreach (var row in store.Rows(model.Sec[t]).Values.Where(r => r[p.Name]?.Type == JTokenType.Integer && (int)r[p.Name] == dead[i].Value).ToList())
							{
								var id = (int)row["ID"];
								if (p.IsDefined(typeof(RequiredAttribute))) { delete(model.Sec[t], id); continue; }
								row[p.Name] = JValue.CreateNull();
								n++;
								if (Ids(model.Sec[t]).TryGetValue(id, out var x)) { p.SetValue(x, null); tracked[x][p.Name] = JValue.CreateNull(); }
							}
				foreach (var d in dead)
					if (Ids(d.Key).TryGetValue(d.Value, out var x)) { Ids(d.Key).Remove(d.Value); tracked.Remove(x); }
				n += dead.Count;
				added.Clear();
				removed.Clear();
				store.Write();
				return n;
			}
		}
	}

	public class DbContextConfiguration
	{
		/// <summary>
		/// Nothing in this stub reads this flag, and changes are always found by comparing with the
		/// stored row, whereas in Entity Framework setting it to false stops automatic change
		/// detection.
		/// </summary>
		public bool AutoDetectChangesEnabled { get; set; } = true;
	}

	public class DbEntityEntry<T> where T : class
	{
		readonly DbContext context;
		readonly T entity;
		internal DbEntityEntry(DbContext context, T entity) { this.context = context; this.entity = entity; }
		// Changes are found by comparing with the values last read or saved, so setting Modified has nothing to do.
		public EntityState State { get => context.StateOf(entity); set { } }
		/// <summary>
		/// The returned entry's Load does nothing, since Get fills every navigation property when a
		/// row is first read; in Entity Framework, Load queries the database for the related entity
		/// unless it is already loaded.
		/// </summary>
		public DbReferenceEntry Reference<TProperty>(Expression<Func<T, TProperty>> navigationProperty) => new DbReferenceEntry();
	}

	public class DbReferenceEntry
	{
		// References are always filled when an entity is read.
		public void Load() { }
	}
}
