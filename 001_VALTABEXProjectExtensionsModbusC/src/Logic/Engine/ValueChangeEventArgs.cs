using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    /// <summary>
    /// Reports a changed value of one tag; ValueChangeEventArgs is in SessionEvents.cs.
    /// </summary>
    public delegate void ValueChangeEvent(object sender, ValueChangeEventArgs e);

}
