/*
 * Base for stacked bar plottables. Each new BarChartPanel is built with an overridable fill
 * opacity (0.5 by default) and a bar type chosen by the "Relative" menu item: absolute stacks when
 * unchecked, percentage stacks when checked.
 */
using ChartLib.Elements;
using System;
using System.Collections.Generic;

using ZedGraph;
using System.Windows.Forms;

namespace ChartLib.PlottingFramework
{
    public abstract class AStackedBarChartPlottable : ABGSGenericChargPlottable<BarChartPanel>
    {
        /// <summary>
        /// Its Checked state is the single source for the bar type, read when the chart is built
        /// and when it is toggled.
        /// </summary>
        protected ToolStripMenuItem useRelative = new ToolStripMenuItem("Relative");
        public AStackedBarChartPlottable(ASoftwareContext softwareContext) : base(softwareContext)
        {
        }

        public AStackedBarChartPlottable(bool relative, string title, string xLabel, string yLabel,
            ASoftwareContext softwareContext) : base(title,xLabel,yLabel, softwareContext)
        {
            origianlTitel = title;
            originalXLabel = xLabel;
            originalYLabel = yLabel;

            useRelative.Checked = relative;
        }

        private void useRelative_Click(object sender, EventArgs e)
        {
            useRelative.Checked = !useRelative.Checked;
            if (chart != null) chart.BarSettings.Type = getBarType();
        }

        private BarType getBarType()
        {
            // Unchecked gives BarType.Stack, where bars sum to their raw values. Checked gives
            // PercentStack, where every bar is scaled to 100%.
            if (!useRelative.Checked)
            {
                return BarType.Stack;
            }
            return BarType.PercentStack;
        }

        protected override BarChartPanel doGetNewChartInstance()
        {
            // The bar type is fixed at creation. Later toggles change BarSettings.Type on the
            // existing chart.
            return new BarChartPanel(getDefaultOpacity(), getBarType(), null);
        }

        protected override void clearChart()
        {
            chart.clear();
        }

        protected virtual double getDefaultOpacity()
        {
            return 0.5d;
        }
    }
}
