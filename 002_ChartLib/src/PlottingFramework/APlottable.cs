/*
 * Base for tree-driven plot views. Every getPanel call returns the same outer BorderlessPanel,
 * which shows "No Data to Display" when empty and otherwise holds the single panel built by the
 * subclass's doGetPanel for the selected RadTreeNode. It tracks the current and previous different
 * node and forwards both to the shared ASoftwareContext, which is linked back to this object at
 * construction and unlinked on Dispose. Bitmap export, refresh events and forced rebuilds all go
 * through getPanel.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using Telerik.WinControls.UI;
using Telerik.WinControls;

using GuiTemplates;

namespace ChartLib.PlottingFramework
{
    public abstract class APlottable : PlottingSelectionItem, IDisposable
    {
        /// <summary>
        /// Updated only when a different node is selected, so lastSelectedNode always holds the
        /// most recent node other than the current one.
        /// </summary>
        protected RadTreeNode selectedNode;
        protected RadTreeNode lastSelectedNode;

        private ASoftwareContext softwarePlottingContext;

        ////
        // Abstract methods
        ////

        protected abstract bool doesNeedDisposalOfOldUIObject(RadPanel lastPanel);

        protected abstract RadPanel doGetPanel(RadTreeNode node);

        ////
        // Event changes
        ////
        public event RefreshRequestedEventHandler RefreshRequested;

        private BorderlessPanel mainReturnPanel = new BorderlessPanel();

        private APlottable()
        {
            mainReturnPanel.Dock = DockStyle.Fill;
            mainReturnPanel.Text = "No Data to Display";
            mainReturnPanel.TextAlignment = ContentAlignment.MiddleCenter;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public APlottable(ASoftwareContext softwareContext) : this()
        {
            this.softwarePlottingContext = softwareContext;
            // softwareContext must not be null here, because SetParent is called on it directly.
            softwarePlottingContext.SetParent(this);
        }

        public ASoftwareContext SoftwareContext
        {
            get { return softwarePlottingContext; }
        }

        /// <summary>
        /// Method required by the plottable to draw itself into a bitmap of the desired size -
        /// required for export procedures
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public virtual Bitmap DrawToBitmap(object selectedObject, int width, int height)
        {
            // Resizes the shared outer panel itself before rendering, so the on-screen view takes
            // the export size.
            Control control = getPanel(selectedObject);
            control.Width = width;
            control.Height = height;
            control.Invalidate();
            control.Refresh();

            Bitmap ret = new Bitmap(width, height);

            control.DrawToBitmap(ret, new Rectangle(0, 0, ret.Width, ret.Height));
            return ret;
        }

        /// <summary>
        /// Refresh requested - can be used through inherited classes of APlottable too
        /// </summary>
        /// <param name="e"></param>
        public virtual bool OnRefreshRequested(RefreshRequestedEventArgs e)
        {
            // Returns whether any handler was attached, letting callers fall back when no one
            // listens.
            if (RefreshRequested != null)
            {
                RefreshRequested(this, e);
                return true;
            }
            return false;
        }

        protected override void doUnselect()
        {
            base.doUnselect();
            if (softwarePlottingContext != null)
            {
                softwarePlottingContext.unselect();
            }
        }
        
        /// <summary>
        /// Called when a selection change in the tree is performed to retrieve a new display panel
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <returns></returns>
        public override RadPanel getPanel(object selectedObject)
        {
            RadPanel ret = null;
            // Remembers the panel currently shown, so it can be compared with the one doGetPanel
            // returns.
            if (mainReturnPanel.Controls.Count > 0 && mainReturnPanel.Controls[0] is RadPanel)
            {
                ret = (RadPanel)mainReturnPanel.Controls[0];
            }

            mainReturnPanel.Controls.Clear();

            // For null or non-node input, the outer panel is returned empty.
            if (selectedObject != null && selectedObject is RadTreeNode)
            {
                RadTreeNode node = (RadTreeNode)selectedObject;
                // Reselecting the same node keeps the previous node history and skips the context
                // notification, but the panel is still rebuilt.
                if (!Object.ReferenceEquals(selectedNode, node))
                {
                    lastSelectedNode = selectedNode;
                    selectedNode = node;
                    if (softwarePlottingContext != null)
                    {
                        softwarePlottingContext.setSelectedNode(selectedNode, lastSelectedNode);
                    }
                }
                RadPanel newPanel = doGetPanel(selectedNode);

                if (!Object.ReferenceEquals(newPanel, ret))
                {
                    // The subclass is only told about the old panel when it differs from the new
                    // one; the return value is not used.
                    if (ret != null) doesNeedDisposalOfOldUIObject(ret);
                }

                if (newPanel != null)
                {
                    newPanel.Dock = DockStyle.Fill;
                    mainReturnPanel.Controls.Add(newPanel);
                }
            }
            return mainReturnPanel;
        }

        ////
        // Staying public:
        ////
        /// <summary>
        /// NEVER TOUCH FROM OUTSIDE SOFTWARE! Triggers a full refresh of the chart for software based changes
        /// like a selection update
        /// </summary>
        public void TriggerFullRefresh()
        {
            // The outer panel is hidden while it rebuilds and shown again even if getPanel throws;
            // the exception is only written to the console.
            mainReturnPanel.Visible = false;
            try
            {
                getPanel(selectedNode);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            mainReturnPanel.Visible = true;
        }

        public void Dispose()
        {
            // Drops all event subscribers, then lets the context clean up and unlinks it, so it no
            // longer points back to this object.
            RefreshRequested = null;

            if (softwarePlottingContext != null)
            {
                softwarePlottingContext.Cleanup();
                softwarePlottingContext.SetParent(null);
                softwarePlottingContext = null;
            }
        }
    }
}
