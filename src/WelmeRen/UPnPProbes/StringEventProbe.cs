/*
 * Output passes each message on to ProbeEvent subscribers; with no subscribers, the message goes
 * nowhere.
 */
using System.ComponentModel;
using WelmeRen.Beans;

namespace WelmeRen.UPnPProbes
{
	[Bean(Category="UPnP Probes")]
	public class StringEventProbe : IOutputProbe
	{
		public StringEventProbe()
		{
		}
				
		public void Output(string message)
		{
			if(ProbeEvent != null)
				ProbeEvent(message);
		}

		public event ProbeOutputDelegate ProbeEvent;
	}
}
