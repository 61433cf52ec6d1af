using System;
using System.ComponentModel;
using OpenSource.UPnP;
using WelmeRen.Beans;
using WelmeRen.Util;
using WelmeRen.ApplicationArchitecture;

namespace WelmeRen.UPnPProbes
{
	/// <summary>
	/// Allows event delegation from the device side to a string Event delegate 
	/// on the specified end point.
	/// </summary>
	[Bean(Category="UPnP Probes")]
	public class StringMethodProbe : IInputProbe
	{
		/// <summary>
		/// The speific delegation that must be implemented to use this class.
		/// </summary>
		/// <param name="message">The string received by the device method.</param>
		/// @see Also
		/// @define Also
		///	    It is a delegation which is parameterized only by a <b>
		///     string</b>.
		///	    <br><Br>
		///	    Because of it's name, we call it
		///     <b>"StringEventHandler"</b>.
		public delegate void StringEventHandler(string message);
		/// <summary>
		/// The delegation which can be implemented in this class.
		/// </summary>
		/// @see StringEventHandler
		/// @define StringEventHandler
		///	    A delegate is set by pointing a reference to a method.
		///	    <br><br>
		///	    
		/// @define Also
		/// But only {@link StringEventHandler} <b>with the same struct of parameters</b>
		///	    as the delegate itself, can be pointed
		///	    to.
		///	    
		public event StringEventHandler Event;

		/// <summary>
		/// Constructor
		/// </summary>
		public StringMethodProbe()
		{
		}
		
		/// <summary>
		/// This function is called by both the ProbeComponent and at runtime,
		/// each method adds a method with a string argument to the device.
		/// </summary>
		/// <param name="relatedService">The service the method is added to.</param>
		/// <param name="beanName">The name of the method to add.</param>
		public void ModifyDeviceInterface(OpenSource.UPnP.UPnPService relatedService, string beanName)
		{
			UPnPAction a = new UPnPAction(relatedService);
			a.Name = beanName;
			// The state variable name is built from the bean name, so the same bean name used
			// twice on a service produces duplicate variable names.
			UPnPStateVariable stateVar = new UPnPStateVariable("A_ARG_TYPE_" + beanName + "_inputString", typeof(String), false);
			stateVar.AddAssociation(beanName, "inputString" );
		
			relatedService.AddStateVariable(stateVar);

			// The argument is in-only and not a return value; it is tied to the per-bean state
			// variable so the device description gives it a string type.
			UPnPArgument returnArg = new UPnPArgument("inputString",String.Empty);
			returnArg.IsReturnValue = false;
			returnArg.Direction = "in";
			returnArg.RelatedStateVar = stateVar;
			returnArg.ParentAction = a;
			a.Arguments.Add(returnArg);

			a.SpecialCase += new UPnPAction.SpecialInvokeCase(this.dynamicString_sink);

			
			relatedService.AddMethod(a);
		}

		private void dynamicString_sink(UPnPAction a, UPnPArgument[] args, out Object returnValue, out UPnPArgument[] Args)
		{
			if (Event != null) {
				if (args!= null && args.Length == 1){
					// The type is checked by its name string, so only an argument whose DataType
					// is exactly "System.String" raises the event; any other is ignored.
					if (args[0].DataType == "System.String")
						Event((string)args[0].DataValue);
				}
			}
			returnValue = null;
			// An empty out-argument array matches the action, which declares no outputs.
			Args = new UPnPArgument[0];
		}
	}
}
