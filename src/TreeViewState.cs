// STUB: placeholder until the real class is written
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ObmeLio
{
    class TreeViewState {} static class TreeViewExtensions { public static TreeViewState GetExpandedNodesState(this TreeView t) { return null; } public static void RestoreExpandedNodesState(this TreeView t, TreeViewState s) {} }
}
