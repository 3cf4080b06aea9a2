// Stands in for Entity Framework 5 with its SQL Server provider (no served EF6 provider reaches a database that runs here),
// keeping the data in one JSON file: the rows of that file, shared by all contexts of the process (lock the store to use them).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Data.Entity
{
	internal class Store
	{
		static readonly Dictionary<string, Store> stores = new Dictionary<string, Store>();
		readonly string path;
		DateTime stamp = DateTime.MaxValue;
		JObject root;
		readonly Dictionary<string, Dictionary<int, JObject>> rows = new Dictionary<string, Dictionary<int, JObject>>();

		Store(string path) { this.path = path; }

		internal static Store For(string path)
		{
			lock (stores)
			{
				if (!stores.TryGetValue(path, out var s)) stores[path] = s = new Store(path);
				return s;
			}
		}

		internal void Fresh()
		{
			var t = File.GetLastWriteTimeUtc(path);
			if (t == stamp) return;
			stamp = t;
			rows.Clear();
			root = new JObject();
			if (File.Exists(path))
				using (var r = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
					root = JObject.Load(r);
		}

		internal Dictionary<int, JObject> Rows(string section)
		{
			if (!rows.TryGetValue(section, out var d))
				rows[section] = d = (root[section] as JArray ?? new JArray()).Cast<JObject>().ToDictionary(o => (int)o["ID"]);
			return d;
		}

		internal void Write()
		{
			foreach (var s in rows) root[s.Key] = new JArray(s.Value.OrderBy(r => r.Key).Select(r => r.Value));
			var tmp = path + ".tmp";
			File.WriteAllText(tmp, root.ToString(Formatting.Indented));
			if (File.Exists(path)) File.Replace(tmp, path, null);
			else File.Move(tmp, path);
			stamp = File.GetLastWriteTimeUtc(path);
		}
	}
}
