namespace VALTABEX.Services.ModbusConnect.Configurator.Handler
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using VALTABEX.Project.Extensions.Connectivity.DAE;
    using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
    using VALTABEX.Services.ModbusConnect.Configurator.Container;
    using VALTABEX.Services.ModbusConnect.Configurator.Data;

    /// <summary>
    /// Keeps the tree in step with the configuration: server root, device nodes (Tag =
    /// DeviceContainer) and object nodes (Tag = ObjectContainer, Checked = Active), plus the
    /// type-to-filter of the device and object nodes.
    /// </summary>
    public class TreeViewHandler
    {
        #region Members

        private const int _DeviceImageIndex = 1;
        private const int _ObjectImageIndex = 2;

        private TreeView _TreeView;
        private ContextMenuStrip _DeviceMenu;
        private ContextMenuStrip _ObjectMenu;

        /// <summary>
        /// Text of the root node without the filter note.
        /// </summary>
        private string _RootText;

        /// <summary>
        /// Current filter text; empty when every node is shown.
        /// </summary>
        private string _Filter = string.Empty;

        /// <summary>
        /// While a filter is set: all device nodes in configuration order, and all object nodes
        /// of each device, shown or not.
        /// </summary>
        private List<TreeNode> _AllDeviceNodes;
        private Dictionary<TreeNode, List<TreeNode>> _AllObjectNodes;

        #endregion

        #region ctor

        public TreeViewHandler(TreeView treeView, ConfigurationEngine configuration, ContextMenuStrip deviceMenu, ContextMenuStrip objectMenu)
        {
            _TreeView = treeView;
            _DeviceMenu = deviceMenu;
            _ObjectMenu = objectMenu;
            _RootText = RootNode.Text;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The fixed server node from the designer.
        /// </summary>
        public TreeNode RootNode
        {
            get { return _TreeView.Nodes[0]; }
        }

        /// <summary>
        /// True while nodes are hidden by the type-to-filter.
        /// </summary>
        private bool IsFiltered
        {
            get { return _Filter.Length > 0; }
        }

        #endregion

        #region Nodes

        /// <summary>
        /// Selects the root again, so the grid is rebound even if the root was selected before.
        /// </summary>
        public void SelectRoot()
        {
            _TreeView.SelectedNode = null;
            _TreeView.SelectedNode = RootNode;
        }

        /// <summary>
        /// Selects the node and scrolls it into view.
        /// </summary>
        public void SelectNode(TreeNode node)
        {
            node.EnsureVisible();
            _TreeView.SelectedNode = node;
        }

        /// <summary>
        /// Removes all device nodes and any filter; the root node and its container stay.
        /// </summary>
        public void Clear()
        {
            ResetFilter();
            RootNode.Nodes.Clear();
        }

        /// <summary>
        /// Appends a node for the device and nodes for its objects in SortIndex order.
        /// </summary>
        public TreeNode AddDeviceNode(SimpleModbusDevice modbusDevice)
        {
            ResetFilter();
            TreeNode deviceNode = new TreeNode(modbusDevice.Name);
            deviceNode.Tag = new DeviceContainer(modbusDevice);
            deviceNode.ImageIndex = deviceNode.SelectedImageIndex = _DeviceImageIndex;
            deviceNode.ContextMenuStrip = _DeviceMenu;
            foreach (SimpleModbusObject modbusObject in modbusDevice.Objects.Values.OrderBy(o => o.SortIndex))
            {
                deviceNode.Nodes.Add(CreateObjectNode(modbusObject));
            }
            RootNode.Nodes.Add(deviceNode);
            return deviceNode;
        }

        /// <summary>
        /// Appends a node for the object to its device node.
        /// </summary>
        public TreeNode AddObjectNode(TreeNode deviceNode, SimpleModbusObject modbusObject)
        {
            ResetFilter();
            TreeNode objectNode = CreateObjectNode(modbusObject);
            deviceNode.Nodes.Add(objectNode);
            return objectNode;
        }

        /// <summary>
        /// The check state is set before the node joins the tree, so it raises no AfterCheck.
        /// </summary>
        private TreeNode CreateObjectNode(SimpleModbusObject modbusObject)
        {
            TreeNode objectNode = new TreeNode(modbusObject.Name);
            objectNode.Tag = new ObjectContainer(modbusObject);
            objectNode.ImageIndex = objectNode.SelectedImageIndex = _ObjectImageIndex;
            objectNode.ContextMenuStrip = _ObjectMenu;
            objectNode.Checked = modbusObject.Active;
            return objectNode;
        }

        /// <summary>
        /// Removes a device or object node and selects its next sibling, else the previous one,
        /// else its parent, so a node stays selected.
        /// </summary>
        public void RemoveNode(TreeNode node)
        {
            ResetFilter();
            TreeNode next = node.NextNode ?? node.PrevNode ?? node.Parent;
            node.Remove();
            _TreeView.SelectedNode = next;
        }

        /// <summary>
        /// The node of the given device, also while it is hidden by the filter.
        /// </summary>
        public TreeNode GetDeviceNode(SimpleModbusDevice modbusDevice)
        {
            return GetDeviceNodes().FirstOrDefault(n => ((DeviceContainer)n.Tag).ModbusDevice == modbusDevice);
        }

        /// <summary>
        /// The node of the given object below its device node.
        /// </summary>
        public TreeNode GetObjectNode(TreeNode deviceNode, SimpleModbusObject modbusObject)
        {
            return AllObjectNodes(deviceNode).FirstOrDefault(n => ((ObjectContainer)n.Tag).ModbusObject == modbusObject);
        }

        /// <summary>
        /// All device nodes in configuration order, including those hidden by the filter.
        /// </summary>
        public IEnumerable<TreeNode> GetDeviceNodes()
        {
            if (IsFiltered)
            {
                SyncFilteredOrder();
                return _AllDeviceNodes.ToArray();
            }
            return RootNode.Nodes.Cast<TreeNode>().ToArray();
        }

        /// <summary>
        /// The object nodes shown below the device node.
        /// </summary>
        public IEnumerable<TreeNode> GetObjectNodes(TreeNode deviceNode)
        {
            return deviceNode.Nodes.Cast<TreeNode>().ToArray();
        }

        /// <summary>
        /// All object nodes of the device node, including those hidden by the filter.
        /// </summary>
        public IEnumerable<TreeNode> AllObjectNodes(TreeNode deviceNode)
        {
            if (IsFiltered)
            {
                SyncFilteredOrder();
                return _AllObjectNodes[deviceNode].ToArray();
            }
            return GetObjectNodes(deviceNode);
        }

        /// <summary>
        /// The device with the given "Location#UnitId" other than the one with excludeId, or null.
        /// The edited values of the containers count, not the saved ones.
        /// </summary>
        public DeviceContainer GetDeviceByUnitizedLocation(string unitizedLocation, Guid excludeId)
        {
            return GetDeviceNodes()
                .Select(n => (DeviceContainer)n.Tag)
                .FirstOrDefault(c => c.ID != excludeId && string.Equals(c.UnitizedLocation, unitizedLocation, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Numbers devices and objects in tree order with one shared counter, as the storage
        /// classes do when loading, on the containers and on the configuration items.
        /// </summary>
        public void RebuildSortIndex()
        {
            int sortIndex = 1;
            foreach (TreeNode deviceNode in GetDeviceNodes())
            {
                DeviceContainer deviceContainer = (DeviceContainer)deviceNode.Tag;
                deviceContainer.SortIndex = deviceContainer.ModbusDevice.SortIndex = sortIndex++;
                foreach (TreeNode objectNode in AllObjectNodes(deviceNode))
                {
                    ObjectContainer objectContainer = (ObjectContainer)objectNode.Tag;
                    objectContainer.SortIndex = objectContainer.ModbusObject.SortIndex = sortIndex++;
                }
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Letters and digits extend the filter, Backspace shortens it and Escape clears it. A key
        /// that would leave no device or object shown is ignored, so a node below the root stays
        /// selected to take the next key.
        /// </summary>
        public void RequestTreeFilter(char key)
        {
            try
            {
                string filter = _Filter;
                if (key == (char)Keys.Escape) filter = string.Empty;
                else if (key == (char)Keys.Back) filter = filter.Length > 0 ? filter.Substring(0, filter.Length - 1) : filter;
                else if (char.IsLetterOrDigit(key)) filter += key;

                if (filter != _Filter) ApplyFilter(filter);
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Shows every node again in configuration order.
        /// </summary>
        public void ResetFilter()
        {
            if (IsFiltered) ApplyFilter(string.Empty);
        }

        /// <summary>
        /// A device is shown when its name or the name of one of its objects contains the filter;
        /// an object when its own name or its device's name does (case is ignored).
        /// </summary>
        private void ApplyFilter(string filter)
        {
            if (IsFiltered) SyncFilteredOrder();
            else
            {
                _AllDeviceNodes = RootNode.Nodes.Cast<TreeNode>().ToList();
                _AllObjectNodes = _AllDeviceNodes.ToDictionary(n => n, n => n.Nodes.Cast<TreeNode>().ToList());
            }

            Func<TreeNode, bool> matches = n => n.Text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
            var shown = new List<KeyValuePair<TreeNode, List<TreeNode>>>();
            foreach (TreeNode deviceNode in _AllDeviceNodes)
            {
                var objectNodes = matches(deviceNode) ? _AllObjectNodes[deviceNode] : _AllObjectNodes[deviceNode].Where(matches).ToList();
                if (matches(deviceNode) || objectNodes.Count > 0) shown.Add(new KeyValuePair<TreeNode, List<TreeNode>>(deviceNode, objectNodes));
            }
            if (shown.Count == 0 && filter.Length > 0) return;

            TreeNode selected = _TreeView.SelectedNode;
            _TreeView.BeginUpdate();
            RootNode.Nodes.Clear();
            foreach (TreeNode deviceNode in _AllDeviceNodes) deviceNode.Nodes.Clear();
            foreach (var pair in shown)
            {
                pair.Key.Nodes.AddRange(pair.Value.ToArray());
                RootNode.Nodes.Add(pair.Key);
            }
            _Filter = filter;
            RootNode.Text = IsFiltered ? string.Format(Localization.Fetch(Localization.Context.Status, "TreeViewFilter"), _RootText, _Filter) : _RootText;
            _TreeView.EndUpdate();
            if (!IsFiltered)
            {
                _AllDeviceNodes = null;
                _AllObjectNodes = null;
            }

            // Keep the selection when it is still shown, else select the first node shown
            if (selected == null || selected.TreeView == null) selected = shown.Count > 0 ? shown[0].Value.FirstOrDefault() ?? shown[0].Key : RootNode;
            selected.EnsureVisible();
            _TreeView.SelectedNode = selected;
        }

        /// <summary>
        /// Takes over moves made in the filtered tree: the shown nodes keep the places the shown
        /// nodes had in the full order, in their new sequence; hidden nodes stay where they are.
        /// </summary>
        private void SyncFilteredOrder()
        {
            MergeShownOrder(_AllDeviceNodes, RootNode.Nodes.Cast<TreeNode>().ToList());
            foreach (TreeNode deviceNode in _AllDeviceNodes)
            {
                MergeShownOrder(_AllObjectNodes[deviceNode], deviceNode.Nodes.Cast<TreeNode>().ToList());
            }
        }

        private static void MergeShownOrder(List<TreeNode> all, List<TreeNode> shown)
        {
            int next = 0;
            for (int pos = 0; pos < all.Count; pos++)
            {
                if (shown.Contains(all[pos])) all[pos] = shown[next++];
            }
        }

        #endregion
    }
}
