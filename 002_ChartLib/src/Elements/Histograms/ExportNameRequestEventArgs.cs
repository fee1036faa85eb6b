using System;

namespace ChartLib.Elements.Histograms {
  /// <summary>
  /// Asks listeners for an export file name. ExportFileName starts as the proposed name and a
  /// handler may replace it; BaseEntity and GroupKey tell what is being exported.
  /// </summary>
  public class ExportNameRequestEventArgs : EventArgs {
    public readonly object BaseEntity;
    public readonly object GroupKey;
    public string ExportFileName { get; set; }

    public ExportNameRequestEventArgs(object baseEntity, string exportFileName, object groupKey) {
      BaseEntity = baseEntity;
      ExportFileName = exportFileName;
      GroupKey = groupKey;
    }
  }

  public delegate void ExportNameRequestEventHandler(object sender, ExportNameRequestEventArgs e);
}
