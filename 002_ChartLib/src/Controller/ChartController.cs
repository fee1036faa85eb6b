/*
 * Lazily created single instance that builds a line chart frame and runs a form's message loop.
 */
using System.Windows.Forms;
using ChartLib.Elements;
using ZedGraph;

namespace ChartLib.Controller
{
    public class ChartController
    {

        private static ChartController instance = null;


        static void Main(string[] args)
        {
        }

        private ChartController()
        {
        }


        public static ChartController getInstance()
        {
            if (instance == null)
            {
                instance = new ChartController();
            }

            return instance;
        }


        public LineChartFrame buildLineChartFrame()
        {
            // Visual styles are switched on before the frame's controls are created, because they
            // must be enabled before controls exist to take effect.
            Application.EnableVisualStyles();
            LineChartFrame lineChartFrame = new LineChartFrame();

            return lineChartFrame;
        }


        public void show(Form f)
        {
            // Application.Run blocks until the form closes.
            Application.Run(f);
        }
    }
}
