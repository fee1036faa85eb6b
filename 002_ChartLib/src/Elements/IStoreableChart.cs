/*
 * Contract for charts keyed by a string and storing named boolean settings.
 */
using System.Collections.Generic;
namespace ChartLib.Elements
{
	public interface IStoreableChart
	{
		string getChartKey();
		void loadChartSettings(Dictionary<string, bool> settings);
		System.Collections.Generic.Dictionary<string, bool> getChartSettings();
	}
}
