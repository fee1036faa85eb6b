/*
 * Three serializable event payloads with read-only fields set once in their constructors: one
 * carries a processed entry object, one pairs a HistogramPanel with its HistogramData, and one
 * carries an arbitrary object when charts are finalized.
 */
using System;
using TELVOTROStatistics.Stats;
using EnvironmentVariables;
using GuiTemplates;

namespace ChartLib.Elements.Histograms {
  [Serializable]
  public class HistogramEntryProcessedEventArgs : EventArgs {
    public readonly object ProcessedObject;
    public HistogramEntryProcessedEventArgs(object processedObject) {
      ProcessedObject = processedObject;
    }
  }
  [Serializable]
  public class HistogramChartPostProcessEventArgs : EventArgs {
    public readonly HistogramPanel Histogram;
    public readonly HistogramData Data;
    public HistogramChartPostProcessEventArgs(HistogramPanel histogram, HistogramData data) {
      Histogram = histogram;
      Data = data;
    }
  }
  [Serializable]
  public class ChartsFinalizingArgs : EventArgs {
    public readonly object Data;
    public ChartsFinalizingArgs(object data) {
      Data = data;
    }
  }
}
