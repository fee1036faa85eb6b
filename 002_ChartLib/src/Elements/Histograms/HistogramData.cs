using System;
using System.Collections.Generic;
using System.Reflection;

namespace ChartLib.Elements.Histograms
{

	public class HistogramData : IComparable<HistogramData>
	{

		readonly public string XLabel = "";
		readonly public string Title = "";
		private int order;
		private string classMethodName = "";
		/// <summary>
		/// Maps each class name to its values in the order they were added. Only classes that
		/// received at least one value appear here.
		/// </summary>
		readonly public Dictionary<string, List<double>> ClassValues = new Dictionary<string, List<double>>();

		public HistogramData(string title, string classMethodName, string xLabel, int order)
		{
			this.XLabel = xLabel;
			this.Title = title;
			this.order = order;
			this.classMethodName = classMethodName;
		}

		public void addValue(string className, double value)
		{
			// NaN never creates a class entry, so no class is ever left empty.
			if (!double.IsNaN(value))
			{
				if (!ClassValues.ContainsKey(className))
				{
					ClassValues.Add(className, new List<double>());
				}
				ClassValues[className].Add(value);
			}
		}

		public void addValue(object entry, double value)
		{
			// Used when no shared class method was resolved. When the lookup fails, the value is
			// grouped under the empty-string class.
			string className = this.getClassName(entry, this.classMethodName);
			this.addValue(className, value);
		}

		/// <summary>
		/// Take the stated method name and cast it to a class with that method then
		/// evaluate it.
		/// </summary>
		/// <returns>the class name or the empty string</returns>
		public string getClassName(object o, string methodName)
		{
			string className = "";
			try
			{

				// A null method name, a missing method, a null result or any thrown exception all
				// give the empty string. A null object throws and ends up here too.
				if (methodName != null)
				{
					var method = o.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					if (method != null)
					{
						var val = method.Invoke(o, new object[0]);
						if (val != null)
						{
							return val.ToString();
						}
					}
				}
			}
			catch
			{
				//If we can't find the field then do nothing and return the empty string.
			}
			return className;
		}

		#region IComparable<HistogramData> Members

		public int CompareTo(HistogramData other)
		{
            // Equal order values compare as equal, so the order of such histograms after
            // Array.Sort is not fixed.
            return this.order.CompareTo(other.order);			
		}
	
		#endregion
	}
}
