using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    /// <summary>
    /// The expanded nodes of a tree, kept by what each node stands for (its Tag's type and Id),
    /// since LoadTree rebuilds the tree from new node objects.
    /// </summary>
    class TreeViewState
    {
        private HashSet<string> expandedKeys = new HashSet<string>();

        public HashSet<string> ExpandedKeys { get => expandedKeys; set => expandedKeys = value; }
    }

    /// <summary>
    /// Saves and restores the expanded state of the to-do and time log trees. Neither method
    /// throws, because the callers end their update with EndUpdate.
    /// </summary>
    static class TreeViewExtensions
    {
        public static TreeViewState GetExpandedNodesState(this TreeView treeView)
        {
            TreeViewState state = new TreeViewState();
            try
            {
                SaveExpandedNodes(treeView.Nodes, state);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return state;
        }

        public static void RestoreExpandedNodesState(this TreeView treeView, TreeViewState state)
        {
            try
            {
                RestoreExpandedNodes(treeView.Nodes, state);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static void SaveExpandedNodes(TreeNodeCollection nodes, TreeViewState state)
        {
            foreach (TreeNode node in nodes)
            {
                string key = GetNodeKey(node);
                if (node.IsExpanded && key != null)
                {
                    state.ExpandedKeys.Add(key);
                }
                SaveExpandedNodes(node.Nodes, state);
            }
        }

        private static void RestoreExpandedNodes(TreeNodeCollection nodes, TreeViewState state)
        {
            foreach (TreeNode node in nodes)
            {
                string key = GetNodeKey(node);
                if (key != null && state.ExpandedKeys.Contains(key))
                {
                    node.Expand();
                }
                RestoreExpandedNodes(node.Nodes, state);
            }
        }

        /// <summary>
        /// For example "ToDoProject 5000001". A Tag of any other type gives null, and such a node
        /// is not kept.
        /// </summary>
        private static string GetNodeKey(TreeNode node)
        {
            if (node.Tag is ToDoProject)
            {
                return "ToDoProject " + ((ToDoProject)node.Tag).Id;
            }
            if (node.Tag is ToDo)
            {
                return "ToDo " + ((ToDo)node.Tag).Id;
            }
            if (node.Tag is TimeLogProject)
            {
                return "TimeLogProject " + ((TimeLogProject)node.Tag).Id;
            }
            if (node.Tag is TimeLogTask)
            {
                return "TimeLogTask " + ((TimeLogTask)node.Tag).Id;
            }
            return null;
        }
    }
}
