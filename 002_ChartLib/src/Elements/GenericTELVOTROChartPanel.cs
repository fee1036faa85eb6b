namespace ChartLib.Elements {
	/// <summary>
	/// The name most charts of this library use for <see cref="GenericBGSChartPanel"/>; it adds
	/// nothing, so both names stand for the same chart panel.
	/// </summary>
	public class GenericTELVOTROChartPanel : GenericBGSChartPanel {
		public GenericTELVOTROChartPanel() { }

		public GenericTELVOTROChartPanel(string chartKeyName) : base(chartKeyName) { }
	}
}
