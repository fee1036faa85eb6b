/*
 * Event data pairing the ZedGraph X axis and Y axis involved in a change.
 */
using System;
using ZedGraph;

namespace ChartLib.Elements {
	public class AxisChangedEventArgs : EventArgs {

		public XAxis XAxis { get; set; }
		public YAxis YAxis { get; set; }

		public AxisChangedEventArgs(XAxis xAxis, YAxis yAxis) {
			XAxis = xAxis;
			YAxis = yAxis;
		}

	}

}
