namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    using System;
    using System.ComponentModel;
    using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
    using VALTABEX.Services.ModbusConnect.Configurator.Data;

    /// <summary>
    /// Common part of the property-grid containers of the tree nodes. Edits stay in the container
    /// and are marked by IsChanged until AcceptChanges copies them to the model or ResetChanges
    /// reloads them from it. The grid shows the properties in PropertyOrder.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public abstract class ContainerBase : INotifyPropertyChanged
    {
        #region Constructors

        protected ContainerBase()
        {
            ID = Guid.NewGuid();
        }

        /// <summary>
        /// The derived container keeps the typed item and loads its values with ResetChanges once
        /// it has set it; this constructor must not call ResetChanges itself.
        /// </summary>
        protected ContainerBase(SimpleModbusBase item)
            : this()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Identifies the container, so that uniqueness checks can leave out the edited item itself.
        /// </summary>
        [Browsable(false)]
        public Guid ID { get; private set; }

        [LocalizedDescription("Name")]
        [LocalizedCategory("Common")]
        public virtual string Name { get; set; }

        /// <summary>
        /// Edited through the check box of the tree node, not in the grid.
        /// </summary>
        [Browsable(false)]
        public bool Active { get; set; }

        /// <summary>
        /// Set by the form when the container was edited; cleared by AcceptChanges and ResetChanges.
        /// </summary>
        [Browsable(false)]
        public bool IsChanged { get; set; }

        [Browsable(false)]
        public int SortIndex { get; set; }

        #endregion

        #region Change tracking

        public virtual void AcceptChanges()
        {
            IsChanged = false;
        }

        public virtual void ResetChanges()
        {
            IsChanged = false;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
