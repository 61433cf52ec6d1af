/*
 * Adds an action named after the bean, with one boolean input argument, to a UPnP service, and
 * raises Event with the value each time that action is invoked.
 */
using System;
using System.ComponentModel;
using OpenSource.UPnP;
using WelmeRen.Beans;
using WelmeRen.ApplicationArchitecture;

namespace WelmeRen.UPnPProbes
{
	[Bean(Category="UPnP Probes")]
	public class BoolMethodProbe : IInputProbe
	{
		public delegate void BoolEventHandler(bool message);
		public event BoolEventHandler Event;

		public BoolMethodProbe()
		{
		}
		
		public void ModifyDeviceInterface(OpenSource.UPnP.UPnPService relatedService, string beanName)
		{
			UPnPAction a = new UPnPAction(relatedService);
			a.Name = beanName;
			// Embedding beanName keeps each probe's argument variable distinct within one service:
			// bean Lamp gets A_ARG_TYPE_Lamp_inputBoolean.
			UPnPStateVariable stateVar = new UPnPStateVariable("A_ARG_TYPE_" + beanName + "_inputBoolean", typeof(Boolean), false);
			stateVar.AddAssociation(beanName, "inputBoolean" );

			relatedService.AddStateVariable(stateVar);

			UPnPArgument returnArg = new UPnPArgument("inputBoolean",false);
			returnArg.IsReturnValue = false;
			returnArg.Direction = "in";
			returnArg.RelatedStateVar = stateVar;
			returnArg.ParentAction = a;
			a.Arguments.Add(returnArg);
			
			a.SpecialCase += new UPnPAction.SpecialInvokeCase(this.dynamicBool_sink);
			
			relatedService.AddMethod(a);
		}

		private void dynamicBool_sink(UPnPAction a, UPnPArgument[] args, out Object returnValue, out UPnPArgument[] Args)
		{
			if (Event != null)
			{
				// Event is raised only for exactly one boolean argument; other calls are silently
				// accepted and still answer with no output arguments.
				if (args!= null && args.Length == 1)
				{
					if (args[0].DataValue is Boolean)
						Event((bool)args[0].DataValue);
				}
			}
			returnValue = null;
			Args = new UPnPArgument[0];
		}
	}
}
