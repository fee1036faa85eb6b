/*
 * Holds chart series data for the plotting layer. DataSet carries X/Y points or bar values plus
 * styling. SimpleDataSet carries parallel X and Y arrays and can rescale Y values per pipeline
 * version. EventTagDataSet pairs X positions with label sets, and DataSet1D keeps a sorted copy of
 * one-dimensional values. None of the classes draws anything; they only copy, reshape and store
 * what their constructors receive. Several constructors convert their input into a two-row layout,
 * with X values in row 0 and Y values in row 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ZedGraph;
using System.Drawing.Drawing2D;

namespace ChartLib
{
    /// <summary>
    /// Holds one of two shapes of data. The point constructors fill dataPoints (2×n). The bar
    /// constructor fills barPlotXValues and barPlotYValues and leaves dataPoints null.
    /// </summary>
    public class DataSet
    {
        /// <summary>
        /// Read only at construction, when lineWidth is passed as null. Changing this static
        /// affects only DataSet objects built afterwards.
        /// </summary>
        public static float DEFAULT_LINESTRENGHT = 1.0f;

        /// <summary>
        /// The labels of the data points. index-wise relating to dataPoints[0,i]-dataPoints[1,i] where point (dataPoints[0,i]/dataPoints[1,i]) is labeled by pointLabels[i].
        /// </summary>
        public string[] pointLabels;

        public double[,] dataPoints
        {
            get;
            set;
        } // this is for X values in dataPoints[0,i] and Y values in dataPoints[1,i]

        public bool lineVisible
        {
            get;
            set;
        }
        public bool fillArea
        {
            get;
            set;
        }

        public string label
        {
            get;
            set;
        }

        public Color? userColor
        {
            get;
            set;
        }
        public bool visible
        {
            get;
            set;
        }

        public DashStyle dashStyle // used for line drawing
        {
            get;
            set;
        }

        public ZedGraph.SymbolType symbolType
        {
            get;
            set;
        }

        public float lineWidth
        {
            get;
            set;
        }

        public float symbolSize
        {
            get;
            set;
        }


        /// <summary>
        /// Filled only by the bar constructor. It is index-wise paired with barPlotXValues, the
        /// category names.
        /// </summary>
        public double[] barPlotYValues;
        public string[] barPlotXValues;

        /// <summary>
        /// Starts as an empty list, and no constructor here adds to it.
        /// </summary>
        public List<double> hiLowBaseValues = new List<double>();

        /// <summary>
        /// points is stored by reference, not copied. visible is true only for a non-null,
        /// non-empty array; Length counts every cell of the 2D array, so a 2×0 array leaves the set
        /// invisible.
        /// </summary>
        public DataSet(double[,] points, string label, bool lineVisible, bool fillArea, Color? userColor = null,DashStyle style = DashStyle.Solid, float? lineWidth = null, float symbolSize = 7.2f)
        {
            this.dataPoints = points;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DataSet.DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = symbolSize;
            this.symbolType = SymbolType.None;
            if (points!=null && points.Length > 0) visible = true;
            else visible = false;
        }

        /// <summary>
        /// Copies each float into a new double[2,n], so points needs at least two rows. Unlike the
        /// double[,] constructor, visible is set true even when n is 0, and symbolSize is fixed at
        /// 7.2.
        /// </summary>
        public DataSet(float[,] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null)
        {
            double[,] dataPoints = new double[2,points.GetLength(1)];
            for (int i = 0; i < points.GetLength(1); i ++)
            {
                dataPoints[0,i] = points[0,i];
                dataPoints[1,i] = points[1,i];
            }

            this.dataPoints = dataPoints;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DataSet.DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
        }

        /// <summary>
        /// This constructor is used to create a human-readable interpretable graphical dataset containing labels for each data point
        /// pointLabels[i] is the label of the point (points[0,i],points[1,i])
        /// </summary>
        /// <param name="points"></param>
        /// <param name="label"></param>
        /// <param name="pointLabels"></param>
        /// <param name="lineVisible"></param>
        /// <param name="fillArea"></param>
        /// <param name="userColor"></param>
        /// <param name="style"></param>
        /// <param name="lineWidth"></param>
        public DataSet(float[,] points, string label, string[] pointLabels, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null) : this(points, label,lineVisible,fillArea, userColor, style,lineWidth)
        {
            // The chained constructor has already converted the points; the label array is
            // attached afterwards by reference.
            this.pointLabels = pointLabels;
        }

        /// <summary>
        /// The two arrays are packed into one double[2,n], where n comes from xValues. The symbol
        /// size and type are taken from the arguments instead of the fixed defaults the other
        /// constructors use.
        /// </summary>
        public DataSet(double[] xValues, double[] yValues, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null, float symbolSize = 7.2f, SymbolType symbolType = SymbolType.None)
        {
            double[,] dataPoints = new double[2, xValues.Length];
            // A double[2,n] is laid out row by row, so byte offset 0 starts row 0 (X) and offset
            // n*8 starts row 1 (Y). For n=3, Y begins at byte 24. yValues must hold at least n
            // elements or BlockCopy throws; extra Y values are ignored.
            System.Buffer.BlockCopy(xValues, 0, dataPoints, 0, xValues.Length * sizeof(double));
            System.Buffer.BlockCopy(yValues, 0, dataPoints, xValues.Length * sizeof(double), xValues.Length * sizeof(double));

            this.dataPoints = dataPoints;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DataSet.DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = symbolSize;
            this.symbolType = symbolType;
        }

        /// <summary>
        /// Same packing as the constructor above, plus per-point labels. Symbol size and type are
        /// fixed at 7.2 and None.
        /// </summary>
        public DataSet(double[] xValues, double[] yValues, string[] pointLabels, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null)
        {
            double[,] dataPoints = new double[2, xValues.Length];
            System.Buffer.BlockCopy(xValues, 0, dataPoints, 0, xValues.Length * sizeof(double));
            System.Buffer.BlockCopy(yValues, 0, dataPoints, xValues.Length * sizeof(double), xValues.Length * sizeof(double));

            this.dataPoints = dataPoints;
            this.pointLabels = pointLabels;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DataSet.DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
        }

        /// <summary>
        /// Bar-chart constructor. dataPoints stays null, lineVisible keeps its default of false,
        /// and barLabels becomes pointLabels.
        /// </summary>
        public DataSet(double[] yValues, string[] xLabels, string label, 
            bool fillArea, Color? userColor = null, float? lineWidth = null, string[] barLabels = null, DashStyle style = DashStyle.Solid)
        {
            this.barPlotXValues = xLabels;
            this.barPlotYValues = yValues;
            this.pointLabels = barLabels;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.lineWidth = lineWidth == null ? DataSet.DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
            this.dashStyle = style;
        }
    }

    /// <summary>
    /// Keeps X and Y as two parallel one-dimensional arrays instead of a 2×n block. Arrays are
    /// stored by reference.
    /// </summary>
    public class SimpleDataSet
    {
        public double[] XDataPoints;// for X values 
        public double[] YDataPoints;// for Y values

        public string[] PipelineVersions;//empty for most, needed for plot few only!
        /// <summary>
        /// Filled lazily by VersionNormalizedYDataPoints. Once set, it is never recomputed.
        /// </summary>
        private double[] versionNormalizedYDataPoints;//used by plot few

        public string[] pointLabels;


        public string RunName { get; set; }

        public DashStyle dashStyle // used for line drawing
        {
            get;
            set;
        }

        public SymbolType symbolType
        {
            get;
            set;
        }

        public string label;
        public Color? userColor;
        public bool visible;


        /// <summary>
        /// visible follows XDataPoints only: it is true when that array is non-null and non-empty,
        /// whatever YDataPoints holds.
        /// </summary>
        public SimpleDataSet(double[] XDataPoints, double[] YDataPoints, string label = "", Color? userColor = null,
            DashStyle dashStyle = System.Drawing.Drawing2D.DashStyle.Solid, ZedGraph.SymbolType symbolType = ZedGraph.SymbolType.None, string[] barLabels = null)
        {
            this.XDataPoints = XDataPoints;
            this.YDataPoints = YDataPoints;
            this.label = label;
            this.userColor = userColor;
            this.dashStyle = dashStyle;
            this.symbolType = symbolType;
            pointLabels = barLabels;
            if (XDataPoints != null && XDataPoints.Length > 0) visible = true;
            else visible = false;
        }



	    /// <summary>
	    /// Example: "4.2.1" has dots at 1 and 3, so it becomes "4.2". "4.2" has no second dot, so
	    /// the search returns -1 and the string is kept. With no dot at all, the second search
	    /// starts at 0 and also returns -1.
	    /// </summary>
	    private string getCoreVersionFromFullVersion(string fullVersion)
	    {
			//return the truncated version, only the major and minor parts; a version with no more parts stays whole
			int end = fullVersion.IndexOf(".", fullVersion.IndexOf(".") + 1);
			return end < 0 ? fullVersion : fullVersion.Substring(0, end);
	    }

        /// <summary>
        /// normalized so that the median of all the yDataPoints from the pipeline version of this data set is equal
        /// to the median of all the yDataPoints in the set across all pipeline versions
        /// </summary>
		public double[] VersionNormalizedYDataPoints
		{
			// Groups the Y values by major.minor version, gets a median per group and one for all
			// values together, then scales each point by overall median / group median.
			get  {
		        // The cached result is returned as is, so later changes to YDataPoints or
		        // PipelineVersions are not reflected.
		        if (versionNormalizedYDataPoints != null)//if we have computed this field
		        {
			        return versionNormalizedYDataPoints;
		        }
		        // Nothing is cached on this path, so setting PipelineVersions later still lets the
		        // values be computed.
		        if (PipelineVersions == null) return null;
		        // PipelineVersions is indexed in step with YDataPoints, so it must have at least
		        // as many entries.
		        versionNormalizedYDataPoints = new double[YDataPoints.Length];

				Dictionary<string,double> medianForPipelineVersion  = new  Dictionary<string,double>();
		        
				Dictionary<string, List<double>> dataForPipelineVersions = new Dictionary<string, List<double>>();
		        List<double> overallData = new List<double>();
		        for (int i = 0; i < YDataPoints.Count<double>(); i++)
		        {
			        // Null or empty versions share the "" group. "4.2.1" and "4.2.7" both fall
			        // into "4.2".
			        string ver = (!string.IsNullOrEmpty(PipelineVersions[i]))? getCoreVersionFromFullVersion(PipelineVersions[i]) : "";
				        if (!dataForPipelineVersions.ContainsKey(ver))
				        {
					        dataForPipelineVersions[ver] = new List<double>();
				        }
				        // NaN values are kept out of both the group and the overall list. The
				        // group key was still created above, so every version seen gets a median
				        // entry below.
				        if (!double.IsNaN(YDataPoints[i]))
				        {
					        dataForPipelineVersions[ver].Add(YDataPoints[i]);
					        overallData.Add(YDataPoints[i]);
				        }

		        }

		        foreach (string version in dataForPipelineVersions.Keys)
		        {
			        if (dataForPipelineVersions[version].Count == 0)
			        {
				        // A group with only NaN values gets a NaN median, so all its points
				        // normalize to NaN.
				        medianForPipelineVersion[version] = double.NaN;
			        }
			        else medianForPipelineVersion[version] = TELVOTROStatistics.Stats.Stats.median(dataForPipelineVersions[version]);

		        }

		        for (int ind = 0; ind < YDataPoints.Length; ind++)
		        {
					string ver=(!string.IsNullOrEmpty(PipelineVersions[ind]))? getCoreVersionFromFullVersion(PipelineVersions[ind]) : "";
					// Example: if Stats.median gives 10 for all data and 5 for this point's
					// version, a Y of 6 becomes 10*6/5 = 12. NaN inputs stay NaN.
					versionNormalizedYDataPoints[ind] = (TELVOTROStatistics.Stats.Stats.median(overallData)*YDataPoints[ind])/(medianForPipelineVersion[ver]);
		        }
		        return versionNormalizedYDataPoints;
			}
        }
        /// <summary>
        /// Bar-series constructor. It stores the arrays and labels by reference. dashStyle and
        /// visible are not assigned here and keep their default values.
        /// </summary>
        public SimpleDataSet(double[] XDataPoints, double[] YDataPoints, string[] barLabels, string barSeriesLabel,Color? userColor = null)
        {
            this.XDataPoints = XDataPoints;
            this.YDataPoints = YDataPoints;
            this.pointLabels = barLabels;
            this.label = barSeriesLabel;
            this.userColor = userColor;
            this.symbolType = SymbolType.None;
        }
    }

    /// <summary>
    /// Pairs each X position with a set of tag strings. Both arrays are stored as given, with no
    /// length check.
    /// </summary>
    public class EventTagDataSet 
    {
        public double[] XDataPoints;// for X values 
        public HashSet<string>[] LabelSets;

        public EventTagDataSet(double[] XDataPoints,HashSet<string>[] labelSets)
        {
            this.XDataPoints = XDataPoints;
			this.LabelSets = labelSets;
        }

      
    }

    /// <summary>
    /// One-dimensional series. Values are kept sorted in ascending order, and isInteger is left at
    /// false by both constructors.
    /// </summary>
    public class DataSet1D
    {
		/// <summary>
		/// Labels drawn inline on the graph to replace or augment the legend
		/// index-wise relating to dataPoints[0,i]-dataPoints[1,i] where point (dataPoints[0,i]/dataPoints[1,i]) is labeled by pointLabels[i].
		/// </summary>
		public IEnumerable<string> inlineLabels {get;set;}

        public double[] dataPoints { get; set; } // this is for X values

        public bool lineVisible
        {
            get;
            set;
        }
        public bool fillArea
        {
            get;
            set;
        }

        public string label
        {
            get;
            set;
        }

        public Color? userColor
        {
            get;
            set;
        }
        public bool visible
        {
            get;
            set;
        }

        public DashStyle dashStyle // used for line drawing
        {
            get;
            set;
        }

		public bool isInteger
		{
			get;
			set;
		}

        public DataSet1D(double[] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, IEnumerable<string> inlineLabels = null)
        {
            dataPoints = new double[points.Length];
            // The values are copied before sorting, so the caller's array keeps its order.
            // Example: {3, 1, 2} is stored as {1, 2, 3}.
            System.Buffer.BlockCopy(points, 0, dataPoints, 0, points.Length * sizeof(double));
            Array.Sort(dataPoints);


            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.dashStyle = style;
			this.inlineLabels = inlineLabels;
            if (points != null && points.Length > 0) visible = true;
            else visible = false;
        }

		/// <summary>
		/// Widens each float into a new double array and sorts it in place. visible is set true
		/// even for an empty array.
		/// </summary>
		public DataSet1D(float[] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, IEnumerable<string> inlineLabels = null)
		{
			double[] dataPoints = new double[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				dataPoints[i] = points[i];
			}

			this.dataPoints = dataPoints;
            Array.Sort(dataPoints);

			this.lineVisible = lineVisible;
			this.fillArea = fillArea;
			this.userColor = userColor;
			this.label = label;
			this.visible = true;
			this.dashStyle = style;
			this.inlineLabels = inlineLabels;

		}
    }
}
