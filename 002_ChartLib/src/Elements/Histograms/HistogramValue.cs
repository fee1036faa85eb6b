/*
 * Attribute placed on methods or fields that stores a histogram's title, x-axis label, optional
 * class method name, sort order and minimum SoftwareVersionType. Getters expose the stored values,
 * and isShown decides visibility for a running version.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELVOTROStatistics.Stats;
using CustomDataStructures;
using EnvironmentVariables;
using GuiTemplates;
using Telerik.WinControls.UI;
using Task = System.Threading.Tasks.Task;

namespace ChartLib.Elements.Histograms {
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field)]
  public class HistogramValue : Attribute {
    private readonly string title;
    private readonly string xLabel;
    private readonly string classMethodName;
    private readonly int order;
    private readonly SoftwareVersionType version = SoftwareVersionType.ECM_Ultimate;

    public HistogramValue(
      string title,
      string xLabel,
      string classMethodName = null,
      int order = 0,
      SoftwareVersionType softwareVersion = SoftwareVersionType.ECM_Ultimate) {
      this.title = title;
      this.xLabel = xLabel;
      this.classMethodName = classMethodName;
      this.order = order;
      this.version = softwareVersion;
    }

    public string getTitle() { return this.title; }
    public string getXLabel() { return this.xLabel; }
    public string getClassMethodName() { return this.classMethodName; }
    public int getOrder() { return this.order; }


    /// <summary>
    /// The enum comparison uses the underlying numeric values. Without a softwareVersion argument
    /// the required level is ECM_Ultimate, so only versions whose value is at least that one pass.
    /// </summary>
    public bool isShown(SoftwareVersionType currentVersion) {
      return currentVersion >= version;
    }
  }
}
