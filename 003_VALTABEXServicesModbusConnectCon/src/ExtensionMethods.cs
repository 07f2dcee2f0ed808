using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Falls back to the built-in German name when the assembly has no AssemblyProduct
        /// attribute or its product text is empty.
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                string product = "Modbus2B-CON Konfigurator";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)attributes[0];

                    if (productAttribute.Product != string.Empty)
                    {
                        product = productAttribute.Product;
                    }
                }

                return product;
            }
        }


        /// <summary>
        /// Gibt die Länge der Modbus-Adress-Explosion zurück.
        /// </summary>
        public static int GetMemoryLength(this ModbusDataType instance)
        {
            switch (instance)
            {
                case ModbusDataType.Boolean:
                    return 1;
                case ModbusDataType.Byte:
                    return 1;
                case ModbusDataType.Ushort:
                    return 2;
                case ModbusDataType.Short:
                    return 2;
                case ModbusDataType.Uinteger:
                    return 4;
                case ModbusDataType.Integer:
                    return 4;
                case ModbusDataType.Ulong:
                    return 8;
                case ModbusDataType.Long:
                    return 8;
                case ModbusDataType.Float:
                    return 4;
                case ModbusDataType.Double:
                    return 8;
                case ModbusDataType.String:
                    return 1;

            }

            // Any data type not listed also counts as 1 byte.
            return 1;
        }



        /// <summary>
        /// Maps letter keys A to Z to lowercase 'a' to 'z', top-row and numpad digits to '0' to
        /// '9', and everything else to '\0'. Example: Keys.NumPad3 is 99, giving 48 + (99 - 96) =
        /// 51, which is '3'. Modifier bits make the value exceed these ranges, so combined keys
        /// give '\0'.
        /// </summary>
        public static char ToChar(this Keys instance)
        {
            char key = (char)0;
            if (instance >= Keys.A && instance <= Keys.Z)
                key = (char)('a' + (instance - Keys.A));
            else if (instance >= Keys.D0 && instance <= Keys.D9)
                key = (char)('0' + (instance - Keys.D0));
            else if (instance >= Keys.NumPad0 && instance <= Keys.NumPad9)
                key = (char)('0' + (instance - Keys.NumPad0));

            return key;
        }


        /// <summary>
        /// Reads a start argument of the form "name=value"; the name is matched without case.
        /// Returns defaultValue when the argument is not given.
        /// </summary>
        public static string GetArgumentValue(this string[] args, string name, string defaultValue)
        {
            foreach (string arg in args ?? new string[0])
            {
                string[] parts = arg.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && string.Equals(parts[0], name, StringComparison.OrdinalIgnoreCase))
                    return parts[1];
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns a sorted copy; the array itself stays as it is.
        /// </summary>
        public static string[] Sort(this string[] instance)
        {
            string[] sorted = (string[])instance.Clone();
            Array.Sort(sorted, StringComparer.OrdinalIgnoreCase);
            return sorted;
        }

        #region Tree nodes

        /// <summary>
        /// Moves the node one place up among its siblings. Returns false when the node is already
        /// first.
        /// </summary>
        public static bool MoveUp(this TreeNode instance, bool reselect, bool keepExpanded)
        {
            return instance.MoveTo(instance.Index - 1, reselect, keepExpanded);
        }

        /// <summary>
        /// Moves the node one place down among its siblings, see MoveUp.
        /// </summary>
        public static bool MoveDown(this TreeNode instance, bool reselect, bool keepExpanded)
        {
            return instance.MoveTo(instance.Index + 1, reselect, keepExpanded);
        }

        /// <summary>
        /// reselect selects the node again after the move (removing it drops the selection);
        /// keepExpanded expands it again if it was expanded.
        /// </summary>
        private static bool MoveTo(this TreeNode instance, int newIndex, bool reselect, bool keepExpanded)
        {
            TreeView treeView = instance.TreeView;
            TreeNodeCollection siblings = instance.Parent != null ? instance.Parent.Nodes : treeView?.Nodes;
            if (siblings == null || newIndex < 0 || newIndex >= siblings.Count) return false;

            bool expanded = instance.IsExpanded;
            instance.Remove();
            siblings.Insert(newIndex, instance);
            if (keepExpanded && expanded) instance.Expand();
            if (reselect && treeView != null) treeView.SelectedNode = instance;
            return true;
        }

        /// <summary>
        /// Removes the check boxes of the root and device nodes (levels 0 and 1), so that only
        /// objects show one. The Windows tree view control takes this per node through its state
        /// image; Mono's tree view draws the boxes itself for every node and has no such setting.
        /// </summary>
        public static void HideCheckBoxes(this TreeView instance)
        {
            if (Type.GetType("Mono.Runtime") != null || !instance.IsHandleCreated) return;

            foreach (TreeNode root in instance.Nodes)
            {
                HideCheckBox(instance, root);
                foreach (TreeNode device in root.Nodes) HideCheckBox(instance, device);
            }
        }

        private static void HideCheckBox(TreeView treeView, TreeNode node)
        {
            TVITEM item = new TVITEM
            {
                mask = TVIF_STATE,
                hItem = node.Handle,
                stateMask = TVIS_STATEIMAGEMASK,
                state = 0
            };
            SendMessage(treeView.Handle, TVM_SETITEM, IntPtr.Zero, ref item);
        }

        private const int TVIF_STATE = 0x8;
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TVM_SETITEM = 0x1100 + 63;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEM lParam);

        #endregion
    }
}
