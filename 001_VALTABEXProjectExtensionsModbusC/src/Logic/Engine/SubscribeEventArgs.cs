using System;
using System.Collections.Generic;


namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
	/// <summary>
	/// Reports a tag subscribed or unsubscribed by a client; SubscribeEventArgs is in SessionEvents.cs.
	/// </summary>
	public delegate void SubscribeEvent(object sender, SubscribeEventArgs e);

}
