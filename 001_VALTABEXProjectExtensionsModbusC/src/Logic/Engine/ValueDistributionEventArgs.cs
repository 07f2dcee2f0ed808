using System;
using System.Collections.Generic;

using VALTABEX.Project.Extensions.Connectivity.AgentBase;


namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
	/// <summary>
	/// Carries the tag infos sent out to subscribers.
	/// </summary>
	public delegate void ValueDistributionEvent (object sender, ValueDistributionEventArgs e);

	
	public class ValueDistributionEventArgs : EventArgs
	{

		public IEnumerable<ValtabexAgentTagInfo> TagInfos { get; private set; }


		/// <summary>
		/// The sequence is stored as given, not copied.
		/// </summary>
		public ValueDistributionEventArgs(IEnumerable<ValtabexAgentTagInfo> zTagInfos)
		{
			TagInfos = zTagInfos;
		}
	}

}
