using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CustomDataStructures
{
    public static class ControlExtensions
    {
        private const int WM_SETREDRAW = 0x000B;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Disposes the control after all its child controls, deepest first.
        /// </summary>
        public static void RecursiveDispose(this Control control)
        {
            foreach (Control child in control.Controls.Cast<Control>().ToArray())
            {
                child.RecursiveDispose();
            }
            control.Dispose();
        }

        /// <summary>
        /// Stops the control from repainting until ResumeDrawing (WM_SETREDRAW on Windows; where
        /// user32 is missing, as under Mono on Unix, layout is suspended instead).
        /// </summary>
        public static void SuspendDrawing(this Control control)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                control.SuspendLayout();
            }
        }

        /// <summary>
        /// Lets the control repaint again after SuspendDrawing and repaints it with its children.
        /// </summary>
        public static void ResumeDrawing(this Control control)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SendMessage(control.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            }
            else
            {
                control.ResumeLayout(true);
            }
            control.Invalidate(true);
        }
    }

    public static class ArrayExtensions
    {
        /// <summary>
        /// Whether value lies in [min, max], bounds included.
        /// </summary>
        public static bool between<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        /// <summary>
        /// Rows of equal-length arrays as one array: result[r, i] = rows[r][i], e.g. xs.To2DArray(ys)
        /// gives x in row 0 and y in row 1.
        /// </summary>
        public static T[,] To2DArray<T>(this T[] first, params T[][] more)
        {
            T[][] rows = new[] { first }.Concat(more).ToArray();
            T[,] result = new T[rows.Length, first.Length];
            for (int r = 0; r < rows.Length; r++)
            {
                for (int i = 0; i < first.Length; i++)
                {
                    result[r, i] = rows[r][i];
                }
            }
            return result;
        }

        /// <summary>
        /// A copy with the columns reordered so that row sortRow ascends; the columns stay whole
        /// (an (x, y) pair keeps together).
        /// </summary>
        public static T[,] Sort2D<T>(this T[,] array, int sortRow)
        {
            int rows = array.GetLength(0), cols = array.GetLength(1);
            int[] order = Enumerable.Range(0, cols).OrderBy(c => array[sortRow, c]).ToArray();
            T[,] result = new T[rows, cols];
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    result[r, c] = array[r, order[c]];
                }
            }
            return result;
        }
    }
}
