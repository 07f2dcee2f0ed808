using System;
using System.Collections.Generic;


namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
	/// <summary>
	/// Reports the objects covered by a subscription.
	/// </summary>
	public delegate void SubscribeEvent(object sender, SubscribeEventArgs e);
	
	
	public class SubscribeEventArgs : EventArgs
    {
        public IEnumerable<SimpleModbusObject> SubscribedObjects { get; private set; }


        /// <summary>
        /// The sequence is stored as given, not copied.
        /// </summary>
        public SubscribeEventArgs(IEnumerable<SimpleModbusObject> zSubscribedObjects)
        {
        	SubscribedObjects = zSubscribedObjects;
        }
    }

}
