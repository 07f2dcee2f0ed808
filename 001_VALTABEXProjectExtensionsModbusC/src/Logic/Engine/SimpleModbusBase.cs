using System;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    /// <summary>
    /// Common part of devices, objects and properties: the name, the activation, the tag by which
    /// clients address the item and the position in the configuration.
    /// </summary>
    [Serializable]
    public abstract class SimpleModbusBase
    {
        #region static behaviour

        /// <summary>
        /// Decides how tags are built (device name or location, object name or identifier,
        /// hyphenated property names). Tags are built when an item is created, so a change applies
        /// to items created afterwards.
        /// </summary>
        public static ModbusTagAddressingSchemes TagAddressingScheme { get; set; }

        #endregion

        #region properties

        public string Name { get; set; }

        public bool Active { get; set; }

        public string Tag { get; protected set; }

        public int SortIndex { get; set; }

        #endregion

        #region methods

        public abstract string ToConfigurationString(char separator = '\t');

        #endregion
    }
}
