/*
 * A modal dialog for choosing an assessment view or working mode from a fixed two-level tree. On
 * load it builds the tree, sets SelectedView to the current ModeView work mode and selects the
 * matching node. Each selection change enables OK only when ModeView reports that mode as enabled.
 * OK stores the selected node's text and closes with DialogResult.OK. Cancel closes and leaves
 * SelectedView at the work mode read on load.
 */
using System;
using System.Windows.Forms;

namespace SelteTra
{
    public partial class SelectView : Form
    {
        /// <summary>
        /// Holds the work mode read on load; OK replaces it with the selected node's text, or null
        /// if no node is selected.
        /// </summary>
        internal string SelectedView { get; private set; }

        public SelectView()
        {

            InitializeComponent();
        }

        private void OnSelectViewLoad(object sender, EventArgs e)
        {
            TreeNode root = null;
            root = new TreeNode("ControlSCAN (Gap Analysis)");
            treeView.Nodes.Add(root);

            root = new TreeNode("DiagnosticREVIEW");
            root.Nodes.Add(new TreeNode("DiagnosticREVIEW with Residual Risk Assessment"));
            root.Nodes.Add(new TreeNode("DiagnosticREVIEW with Gap/Deficiency Summary"));
            root.Nodes.Add(new TreeNode("DiagnosticREVIEW with Residual Risk and Gap/Deficiency Summary"));
            treeView.Nodes.Add(root);

            root = new TreeNode("Risk and Control Matrix Assessment", new TreeNode[] {
                new TreeNode("RCM Assessment and Testing"),
                new TreeNode("RCM Executive Summary"),
                new TreeNode("RCM Risk Assessment Summary"),
                new TreeNode("RCM Test of Design and Implementation \"Walkthrough\" Summary"),
                new TreeNode("RCM Test of Operating Effectiveness Summary"),
                new TreeNode("RCM Deficiency (Gap) Summary"),
                new TreeNode("RCM Remediation Summary"),
                new TreeNode("RCM COSO Mapping Summary"),
                new TreeNode("RCM with ICFR and COSO Mapping"),
                new TreeNode("RCM with ICFR Mapping without COSO Mapping"),
            });
            treeView.Nodes.Add(root);

            root = new TreeNode("Comparison of Preliminary and Tested Assessment Results");
            treeView.Nodes.Add(root);

            // SelectedView is set before the search, so it still holds the work mode even when no
            // node matches it.
            SelectedView = ModeView.Instance.WorkMode;
            var root_ = FindNode(treeView.Nodes, SelectedView);
            // Setting SelectedNode raises AfterSelect, which sets OK's enabled state for the
            // preselected mode; with no match, OK keeps its default enabled state.
            if (root_ != null)
                treeView.SelectedNode = root_;
        }

        /// <summary>
        /// Depth-first search that checks a node before its children and returns the first
        /// case-insensitive text match in tree order. A null or empty collection, or no match,
        /// gives null.
        /// </summary>
        TreeNode FindNode(TreeNodeCollection nodes, string text)
        {
            if (nodes != null && nodes.Count > 0)
            {
                foreach (TreeNode node in nodes)
                {
                    if (string.Compare(node.Text, text, true) == 0)
                    {
                        return node;
                    }
                    var child = FindNode(node.Nodes, text);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }

        private void OnButtonOkClick(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            SelectedView = node?.Text;
            // Setting DialogResult on a modal form closes it, so no Close call is needed here.
            DialogResult = DialogResult.OK;
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Disables OK for modes that ModeView does not report as enabled, so a disabled mode
            // cannot be confirmed.
            button1.Enabled = ModeView.Instance.IsModeEnabled(e.Node.Text);
        }
    }
}
