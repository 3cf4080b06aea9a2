namespace System.Data { public enum EntityState { Unchanged, Added, Modified, Deleted, Detached } }
namespace System.Data.Entity {
  using System.Linq;
  public class DbContext { public DbContext(string n){} public int SaveChanges(){return 0;} public DbEntry<T> Entry<T>(T e) where T: class {return null;} public DbConfiguration Configuration {get;} = new DbConfiguration(); }
  public class DbConfiguration { public bool AutoDetectChangesEnabled {get;set;} }
  public class DbEntry<T> where T: class { public EntityState State {get;set;} public DbRef Reference<P>(System.Linq.Expressions.Expression<Func<T,P>> e){return null;} }
  public class DbRef { public void Load(){} }
  public class DbSet<T> : System.Linq.IQueryable<T> where T: class { public T Add(T e)=>e; public T Remove(T e)=>e; public T Find(params object[] k)=>null;
    System.Linq.IQueryable<T> q = new System.Collections.Generic.List<T>().AsQueryable();
    public Type ElementType => q.ElementType; public System.Linq.Expressions.Expression Expression => q.Expression; public System.Linq.IQueryProvider Provider => q.Provider;
    public System.Collections.Generic.IEnumerator<T> GetEnumerator()=>q.GetEnumerator(); System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()=>q.GetEnumerator(); }
}
