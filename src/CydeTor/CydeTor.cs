/*
 * Wraps types from separately loaded assemblies through reflection, so the rest of the program can
 * call them without compile-time references. MIDEVIO.GetConfig loads an assembly and instantiates
 * its MIDEVIO.Config type into a Config. Config.InitAsync then copies the URLs and item list from
 * that instance, wrapping each item in an Item. MIDEVIOView calls static members of the
 * MIDEVIO.View.View type. Members that are absent on the loaded type are skipped, or yield null,
 * false or 0.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CydeTor
{
/// <summary>
/// Proxy over one loaded offer object. Its five property values are read once in the constructor,
/// so later reassignments on the instance are not reflected here.
/// </summary>
internal class Item {
	private readonly Object Instance;
	private readonly Type T;

	public UInt64 ID { get; }
	public string Slug { get; }
	public string[] Tags { get; }
	public string[] Langs { get; }
	public Dictionary<string, string> Params { get; }

	public Item(Object instance) {
		Instance = instance;
		T = Instance.GetType();
		// A missing property or a value that does not unbox as UInt64 gives ID 0. The other
		// properties become null in the same cases.
		ID = (T.GetProperty("ID")?.GetValue(Instance) as UInt64?) ?? 0;
		Slug = T.GetProperty("Slug")?.GetValue(Instance) as string;
		Tags = T.GetProperty("Tags")?.GetValue(Instance) as string[];
		Langs = T.GetProperty("Langs")?.GetValue(Instance) as string[];
		Params = T.GetProperty("Params")?.GetValue(Instance) as Dictionary<string, string>;
	}

	public void Configure() {
		T.GetMethod("Configure")?.Invoke(Instance, null);
	}

	public void Install() {
		T.GetMethod("Install")?.Invoke(Instance, null);
	}

	public bool Check() {
		// False when the method is absent or returns anything other than a bool.
		return (T.GetMethod("Check")?.Invoke(Instance, null) as bool?) ?? false;
	}
}

internal class Config {
	private readonly Type T;
	private readonly Object Instance;
	public string LayoutRootUrl { get; private set; }
	public string ReportUrl { get; private set; }
	public Item[] Items { get; private set; }

	public Config(Type type, Object instance) {
		T = type;
		Instance = instance;
	}

	public async Task InitAsync(Uri uri) {
		try {
			// If the loaded type has no InitAsync, the awaited value is null and the await throws.
			// The catch below then leaves all three properties null.
			await (T.GetMethod("InitAsync")?.Invoke(Instance, new object[] { uri }) as Task);
			LayoutRootUrl = T.GetProperty("LayoutRootUrl")?.GetValue(Instance) as string;
			ReportUrl = T.GetProperty("ReportUrl")?.GetValue(Instance) as string;
			// Interface covariance lets this cast succeed for any sequence of reference-type
			// elements. Otherwise Items stays null.
			IEnumerable<object> items = T.GetProperty("Items")?.GetValue(Instance) as IEnumerable<object>;
			if (items != null) {
				Items = items.Select(i => new Item(i)).ToArray();
			}
		}
		catch (Exception ex) {
			Console.WriteLine(ex);
		}
	}

	public void SetName(string name) {
		InvokeStatic("SetName", new object[] { name });
	}

	public void SetSoftSubKey(string subKey) {
		InvokeStatic("SetSoftSubKey", new object[] { subKey });
	}

	public void SetTempDir(string path) {
		InvokeStatic("SetTempDir", new object[] { path });
	}

	public void SetHttpClient(System.Net.Http.HttpClient client) {
		InvokeStatic("SetHttpClient", new object[] { client });
	}

	/// <summary>
	/// Only public static methods are looked up, and a missing one is silently skipped. An
	/// exception thrown inside the invoked method still reaches the caller.
	/// </summary>
	private void InvokeStatic(string name, params object[] pars) {
		MethodInfo m = T.GetMethod(name, BindingFlags.Public | BindingFlags.Static);
		if (m?.IsStatic == true) {
			m.Invoke(null, pars);
		}
	}
}

internal static class MIDEVIO {
	/// <summary>
	/// Returns null on any failure, including a missing file, a missing type, or a type without a
	/// public parameterless constructor.
	/// </summary>
	public static Config GetConfig(string path) {
		try {
			Assembly assembly = Assembly.LoadFrom(path);
			Type type = assembly.GetType("MIDEVIO.Config");
			if (type != null) {
				Object inst = Activator.CreateInstance(type);
				if (inst != null) {
					return new Config(type, inst);
				}
			}
		}
		catch {}
		return null;
	}
}

internal class MIDEVIOView {
	private readonly Type T;

	public MIDEVIOView(Type type) {
		T = type;
	}

	public void Init(System.Net.Http.HttpClient client, string layoutRootUrl) {
		try {
			object[] args = { client, layoutRootUrl };
			T.GetMethod("Init", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, args);
		}
		catch {}
	}

	public async Task<UserControl> GetAsync(string slug, string lang) {
		object[] args = { slug, lang };
		MethodInfo method = T.GetMethod("GetAsync", BindingFlags.Public | BindingFlags.Static);
		if (method != null) {
			return await (method.Invoke(null, args) as Task<UserControl>);
		}
		else {
			return null;
		}
	}

	public IEnumerable<string> All {
		get {
			return T.GetProperty("All", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as IEnumerable<string>;
		}
	}

	/// <summary>
	/// Only checks that the view type exists. Its static members are looked up again on each call.
	/// </summary>
	public static MIDEVIOView Create(string path) {
		try {
			Assembly assembly = Assembly.LoadFrom(path);
			Type type = assembly.GetType("MIDEVIO.View.View");
			if (type != null) {
				return new MIDEVIOView(type);
			}
		}
		catch {}
		return null;
	}
}
}
