/*
 * Event data carrying an export file name, initially empty.
 */
using System;

namespace ChartLib.Elements {
	public class RequestImageExportArgs : EventArgs {

		public String ExportFileName { get; set; }

		public RequestImageExportArgs() {
			ExportFileName = "";
		}
	}
}
