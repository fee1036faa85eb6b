/*
 * Enum with two members choosing an axis: X_Axis or Y_Axis.
 */
using ZedGraph;
using ChartLib.Elements.Histograms;
using System.Windows.Forms;
using GuiTemplates;

namespace ChartLib.Elements
{
    public enum AdjustmentMode
    {
        X_Axis, Y_Axis
    }

}
