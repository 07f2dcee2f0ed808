using System;
using System.Collections.Generic;


namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
	/// <summary>
	/// Carries a value sent out to subscribers; ValueDistributionEventArgs is in SessionEvents.cs.
	/// </summary>
	public delegate void ValueDistributionEvent (object sender, ValueDistributionEventArgs e);

}
