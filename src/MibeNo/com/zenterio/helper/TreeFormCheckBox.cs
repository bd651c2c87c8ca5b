/*
 * A window listing saved viewpoints and folders as a checkable tree, built recursively from the
 * root folder. When OK is pressed, checked viewpoints are collected depth-first in tree order, the
 * window closes, and then the callback gets the list. Cancel, or closing the window, never calls
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using com.zenterio;

namespace MibeNo.com.zenterio.helper
{
    /// <summary>
    /// The saved viewpoint tree with a check box per viewpoint; OK hands on the checked ones in tree order
    /// </summary>
    public class TreeFormCheckBox : Form
    {
        /// <summary>
        /// CheckBoxes puts a box on every node, folders included. Checking a folder does not check
        /// its children.
        /// </summary>
        private readonly TreeView tree = new TreeView { CheckBoxes = true, Width = 400, Height = 400 };

        public TreeFormCheckBox(string title, string message, Action<List<SavedViewpoint>> onSelected)
        {
            Text = title;
            var panel = this.addVerticalPanel(8, 8);
            panel.addLabel(message);
            addNodes(SavedItemHelper.getRootFolder(), tree.Nodes, -1);
            tree.ExpandAll();
            panel.Controls.Add(tree);
            var buttons = panel.addHorizontalPanel(4, 4, false);
            buttons.addButton("OK", b =>
            {
                // The checked nodes are read before Close, because closing a modeless form
                // disposes it and its tree. onSelected then runs with a plain list that no longer
                // depends on the form.
                var selected = checkedViewpoints(tree.Nodes);
                Close();
                onSelected(selected);
            });
            buttons.addButton("Cancel", b => Close());
            this.fitToContent();
        }

        /// <summary>
        /// Walks the tree as getAllViewPoints does: nested groups with more than 40 children are skipped
        /// </summary>
        private static void addNodes(GroupItem group, TreeNodeCollection nodes, int maxGroupChildren)
        {
            // Each viewpoint becomes a leaf whose Tag holds the SavedViewpoint, which
            // checkedViewpoints later reads back. Each folder adds a node and recurses into that
            // node's collection with a limit of 40. The root call passes -1.
            group.ForEach(maxGroupChildren,
                view => nodes.Add(new TreeNode(view.DisplayName) { Tag = view }),
                folder => addNodes(folder, nodes.Add(folder.DisplayName).Nodes, 40));
        }

        /// <summary>
        /// Visits each node before its children, so the result follows the order shown in the tree.
        /// Folder nodes have no Tag and are skipped even when checked, but their children are still
        /// searched.
        /// </summary>
        private static List<SavedViewpoint> checkedViewpoints(TreeNodeCollection nodes)
        {
            var result = new List<SavedViewpoint>();
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag is SavedViewpoint)
                    result.Add((SavedViewpoint) node.Tag);
                result.AddRange(checkedViewpoints(node.Nodes));
            }

            return result;
        }
    }
}
