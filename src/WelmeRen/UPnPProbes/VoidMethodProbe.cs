using System;
using System.ComponentModel;
using OpenSource.UPnP;
using WelmeRen.Beans;
using WelmeRen.ApplicationArchitecture;

namespace WelmeRen.UPnPProbes
{
	/// <summary>
	/// Allows event delegation from the device side to a void Event delegate 
	/// on the specified end point.
	/// </summary>
	[Bean(Category="UPnP Probes")]
	public class VoidMethodProbe : IInputProbe
	{
		/// <summary>
		/// The speific delegation that must be implemented to use this class.
		/// </summary>
		/// @see Also
		/// @define Also
		///	    It is a delegation which is parameterized only by a <b>
		///     void</b>.
		///	    <br><Br>
		///	    Because of it's name, we call it
		///     <b>"VoidEventHandler"</b>.
		public delegate void VoidEventHandler();
		/// <summary>
		/// The delegation which can be implemented in this class.
		/// </summary>
		/// @see VoidEventHandler
		/// @define VoidEventHandler
		///	    A delegate is set by pointing a reference to a method.
		///	    <br><br>
		///	    
		/// @define Also
		/// But only {@link VoidEventHandler} <b>with the same struct of parameters</b>
		///	    as the delegate itself, can be pointed
		///	    to.
		///	    
		public event VoidEventHandler Event;

		/// <summary>
		/// Constructor
		/// </summary>
		public VoidMethodProbe()
		{
		}
		
		/// <summary>
		/// This function is called by both the ProbeComponent and at runtime,
		/// each method adds a void method to the device.
		/// </summary>
		/// <param name="relatedService">The service the method is added to.</param>
		/// <param name="beanName">The name of the method to add.</param>
		public void ModifyDeviceInterface(OpenSource.UPnP.UPnPService relatedService, string beanName)
		{
			UPnPAction a = new UPnPAction(relatedService);
			a.Name = beanName;
			// Clearing the arguments makes this a no-argument action, so no state variable is
			// needed, unlike the string and bool probes.
			a.Arguments.Clear();
			a.SpecialCase += new UPnPAction.SpecialInvokeCase(this.dynamicVoid_sink);
			relatedService.AddMethod(a);
		}

		private void dynamicVoid_sink(UPnPAction a, UPnPArgument[] args, out Object returnValue, out UPnPArgument[] Args)
		{
			if (Event != null) {
				// Any arguments sent by the caller are ignored; every invocation raises the event
				// once when there is a subscriber.
				Event();
			}
			returnValue = null;
			// Nothing is returned to the UPnP caller, whether or not a handler ran.
			Args = new UPnPArgument[0];
		}
	}
}
