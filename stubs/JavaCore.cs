// Stand-in for the Java VM (JavaCore): no class loader and no bytecode. It runs only Methods
// written in C#, and answers the games' HTTP requests through the slot's proxy, with no network.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace JavaCore
{
	public class VM
	{
		public class Config
		{
			/// <summary>
			/// The stand-in VM has no heap or stacks to size, so the values are not kept.
			/// </summary>
			public Config(int a, int b, int c)
			{
			}
		}

		public delegate byte[] ProxyHttpPostCallback(Environment env, string url, Hashtable query);

		public iGraphics.Graphics Graphics = new iGraphics.Graphics();
		public Dictionary<string, Method> Natives = new Dictionary<string, Method>();
		public Dictionary<string, string> HttpPaths = new Dictionary<string, string>();
		public ProxyHttpPostCallback Proxy;

		/// <summary>
		/// A URL that, without its http://, starts with a mapped prefix goes to the proxy with its
		/// query as name to value. Any other gets no answer: null.
		/// </summary>
		public byte[] HttpPost(Environment env, string url)
		{
			var path = url.StartsWith("http://") ? url.Substring(7) : url;
			if (!HttpPaths.Keys.Any(path.StartsWith)) return null;
			var query = new Hashtable();
			var q = path.IndexOf('?');
			if (q >= 0) {
				foreach (var pair in path.Substring(q + 1).Split('&')) {
					var nv = pair.Split('=', 2);
					query[WebUtility.UrlDecode(nv[0])] = nv.Length > 1 ? WebUtility.UrlDecode(nv[1]) : "";
				}
			}
			return Proxy(env, url, query);
		}
	}

	public class Environment
	{
		public VM vm;
		public int ID;
		public DataStack DataStack = new DataStack();

		public Environment(VM vm, int id)
		{
			this.vm = vm;
			ID = id;
		}

		public void ExecuteFromNative(Method method)
		{
			method.Execute(this);
		}
	}

	/// <summary>
	/// The operand stack that methods pass their arguments and results on.
	/// </summary>
	public class DataStack : Stack<object>
	{
		public int PopInt()
		{
			return (int)Pop();
		}
	}

	public abstract class Method
	{
		public int parameters_size;
		public int parameters_real_size;

		/// <summary>
		/// The stand-in VM has no use for the method's flags.
		/// </summary>
		protected Method(int flags)
		{
		}

		public abstract void Execute(Environment env);
	}

	public class JavaClass
	{
		public JavaValue[] constants;
		public JavaValue[] static_fields;
		public Method[] methods;
	}

	public class JavaObject
	{
		public JavaClass jc;
		public JavaValue[] fields;
	}

	/// <summary>
	/// One field or constant slot.
	/// </summary>
	public class JavaValue
	{
		object value;

		public JavaValue(object value)
		{
			this.value = value;
		}

		public int GetInt() { return (int)value; }
		public void SetInt(int v) { value = v; }
		public object GetObject() { return value; }
		public int[] GetIntArray() { return (int[])value; }
		public byte[] GetByteArray() { return (byte[])value; }
		public short[] GetShortArray() { return (short[])value; }
		public object[] GetObjectArray() { return (object[])value; }
	}
}
