/*
 * Keeps per-chart boolean settings in memory and persists them as one binary-serialized file at
 * DBPATH. Charts are keyed by getChartKey(). Storing merges their flags and rewrites the whole
 * file. Loading hands back the stored flags, or an empty dictionary. Deserialization passes
 * through a binder that accepts only a narrow set of types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ChartLib.Elements {
	public class ChartSettingsManager {

		private static string _dbpath = null;
		public static String DBPATH {
			get { return _dbpath; }
			// Setting the path reloads at once and replaces the in-memory settings with the file
			// contents. If the file does not exist or cannot be read, the current settings stay.
			set {
				_dbpath = value;
				ChartSettingsManager.getInstance().load();
			}
		}

		/// <summary>
		/// Created lazily on the first getInstance call and shared by all callers, including the
		/// DBPATH setter.
		/// </summary>
		private static ChartSettingsManager instance = null;

		/// <summary>
		/// Maps chart key to that chart's flag names and values.
		/// </summary>
		private Dictionary<String, Dictionary<String, bool>> chartsdb = new Dictionary<String, Dictionary<String, bool>>();
		/// <summary>
		/// While this is false, storeChartSettings and loadChartSettings do nothing.
		/// </summary>
		private static bool ENABLED = false;


		private ChartSettingsManager() {

		}

		public static ChartSettingsManager getInstance() {
			if (instance == null) {
				instance = new ChartSettingsManager();
			}
			return instance;
		}

		/// <summary>
		/// A new key stores the chart's dictionary object itself. For an existing key, each
		/// incoming flag overwrites its value and flags not passed stay. The file is rewritten even
		/// when the key or settings are null.
		/// </summary>
		public void storeChartSettings(IStoreableChart chart) {
			if (ENABLED) {
				Dictionary<string, bool> settings = chart.getChartSettings();
				string chartKey = chart.getChartKey();

				if (chartKey != null && settings != null) {
					if (!chartsdb.ContainsKey(chartKey)) {
						chartsdb[chartKey] = settings;
					} else {
						foreach (var kv in settings) {
							chartsdb[chartKey][kv.Key] = kv.Value;
						}
					}
				}

				store();
			}
		}

		/// <summary>
		/// A chart with a null key or no stored entry receives an empty dictionary rather than
		/// nothing.
		/// </summary>
		public void loadChartSettings(IStoreableChart chart) {
			if (ENABLED) {
				Dictionary<string, bool> settings = null;
				String key = chart.getChartKey();
				if (key != null && chartsdb.TryGetValue(key, out settings)) {
					chart.loadChartSettings(settings);
				} else {
					chart.loadChartSettings(new Dictionary<string, bool>());
				}
			}
		}

		/// <summary>
		/// FileMode.Create truncates any existing file. Any exception while writing is swallowed,
		/// leaving memory as the only copy.
		/// </summary>
		private void store() {
			if (DBPATH != null) {
				Stream stream = null;
				try {
					stream = new FileStream(DBPATH, FileMode.Create, FileAccess.Write);
					byte[] buff = objectToByte(chartsdb);
					stream.Write(buff, 0, buff.Length);
				} catch {
				} finally {
					if (stream != null) {
						stream.Close();
					}
				}
			}
		}

		private void load() {
			if (DBPATH != null && File.Exists(DBPATH)) {
				Stream stream = null;
				try {
					stream = new FileStream(DBPATH, FileMode.Open, FileAccess.Read, FileShare.Read);
					byte[] buff = new byte[stream.Length];
					stream.Read(buff, 0, buff.Length);
					// readObject returns null when deserialization fails, so the existing
					// dictionary is kept.
					chartsdb = (Dictionary<String, Dictionary<String, bool>>)readObject(buff, typeof(Dictionary<String, Dictionary<String, bool>>)) ?? chartsdb;
				} catch {
				} finally {
					if (stream != null) {
						stream.Close();
					}
				}
			}
		}

		/// <summary>
		/// The type argument is not consulted. Any deserialization exception is written to the
		/// console, and null is returned.
		/// </summary>
		public static object readObject(byte[] b, Type type = null) {
			var memoryStream = new System.IO.MemoryStream(b);
			var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			binaryFormatter.Binder = new SettingsSerializationBinder();
			object obj = null;
			try {
				obj = binaryFormatter.Deserialize(memoryStream);
			} catch (Exception e) {
				Console.WriteLine(e.ToString());
			}

			memoryStream.Close();

			return obj;
		}

		public static byte[] objectToByte(object o) {
			var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			var stream = new System.IO.MemoryStream();
			binaryFormatter.Serialize(stream, o);
			byte[] ret = stream.ToArray();
			stream.Close();

			return ret;
		}

		/// <summary>
		/// Restricts deserialization to the generic collections, strings and booleans used by the settings store.
		/// </summary>
		private sealed class SettingsSerializationBinder : System.Runtime.Serialization.SerializationBinder {
			/// <summary>
			/// Throwing here aborts Deserialize; readObject catches that and yields null.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !isAllowed(type)) {
					throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
				}
				return type;
			}

			/// <summary>
			/// Arrays are judged by their element type. For example, Dictionary&lt;String,
			/// Dictionary&lt;String, bool&gt;&gt; passes because string and bool do.
			/// List&lt;int&gt; fails because int is neither string, bool nor a
			/// System.Collections.Generic type.
			/// </summary>
			private static bool isAllowed(Type type) {
				if (type.IsArray) {
					return isAllowed(type.GetElementType());
				}
				if (type == typeof(string) || type == typeof(bool)) {
					return true;
				}
				if (type.Assembly != typeof(object).Assembly || type.Namespace != "System.Collections.Generic") {
					return false;
				}
				return !type.IsGenericType || type.GetGenericArguments().All(isAllowed);
			}
		}
	}
}
