/*
 * Event data holding two x-values, x1 and x2, set by the constructor and changeable afterwards by
 * any handler.
 */
using System;
using System.Windows.Forms;
using ZedGraph;
using CustomDataStructures;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements
{
    public class ChartSelectionChangedEventArgs : EventArgs
    {
        public double x1 { get; set; }
        public double x2 { get; set; }
        /// <summary>
        /// Stores both values as given; nothing requires x1 to be below x2.
        /// </summary>
        public ChartSelectionChangedEventArgs(double x1, double x2) { this.x1 = x1; this.x2 = x2; }
    }
}
