using System;
using OpenSource.UPnP;
using OpenSource.Utilities;
using WelmeRen.ApplicationArchitecture;
using WelmeRen.Util;

namespace WelmeRen.UPnPDesignComponent
{
	/// <summary>
	/// A wrapper around the WelmeRenNetService, that handles all necessary UPnP communication.
	/// </summary>
	public class WelmeRenNetService  
	{
		/// <summary>
		/// The name of the service as defined in its UPnP definition.
		/// </summary>
		public const string SERVICE_NAME = "StructuralService";
		
	//service events
		/// <summary>
		///Called whenever a subscribe message is received
		/// </summary>
		/// <param name="sender">The WelmeRenNetService that triggered the event.</param>
		/// <param name="Success">Whether the subscribe was successful.</param>
		public delegate void SubscribeHandler(WelmeRenNetService sender, bool Success);

		/// <summary>
		/// Whenever a change is detected to the state
		/// variable <i>output</i>, this event is triggered.
		/// </summary>
		public delegate void StateVariableModifiedHandler_output(WelmeRenNetService sender, string NewValue);

		public event SubscribeHandler OnSubscribe;

		/// <summary>
		/// Held in a WeakEvent rather than a plain delegate, so the service does not keep listeners
		/// alive on its own; handlers go through Register and UnRegister below.
		/// </summary>
		private WeakEvent outputModifiedEvent = new WeakEvent();

		/// <summary>
		/// Triggered whenever the state variable <i>output</i> is modified.
		/// </summary>
		public event StateVariableModifiedHandler_output OnStateVariable_output
		{
			add
			{
				outputModifiedEvent.Register(value);
			}
			remove
			{
				outputModifiedEvent.UnRegister(value);
			}
		}

		/// <summary>
		/// A reference to the OpenSource.UPnP.UPnPService object associated with this.
		/// </summary>
		internal OpenSource.UPnP.UPnPService service;

		/// <summary>
		/// Returns the current state variable value of output
		/// </summary>
		public string output
		{
			get
			{
				// Reads the proxy's cached copy of the state variable rather than asking the
				// device, so it reflects the last evented value.
				return (string)service.GetStateVariable("output");
			}
		}
	
		/// <summary>
		/// Constructor. 
		/// </summary>
		/// <param name="s">A UPnPService object to perform the underlying communication under.</param>
		public WelmeRenNetService(OpenSource.UPnP.UPnPService s)
		{
			this.service = s;

			//service event
			this.service.OnSubscribe += new OpenSource.UPnP.UPnPService.UPnPEventSubscribeHandler(_subscribe_sink);
			//state variable
			service.GetStateVariableObject("output").OnModified += new OpenSource.UPnP.UPnPStateVariable.ModifiedHandler(output_ModifiedSink);
		}

		/// <summary>
		/// Frees any resources and event sink bindings of the object.
		/// </summary>
		public void Dispose()
		{
			//service event
			this.service.OnSubscribe -= new OpenSource.UPnP.UPnPService.UPnPEventSubscribeHandler(_subscribe_sink);
			// Drops every external OnSubscribe handler, so after Dispose no subscribe result
			// reaches old listeners even if one is still in flight.
			OnSubscribe = null;
			//state variable
			service.GetStateVariableObject("output").OnModified -= new OpenSource.UPnP.UPnPStateVariable.ModifiedHandler(output_ModifiedSink);
		}

		/// <summary>
		/// Returns a reference to the OpenSource.UPnP.UPnPService object associated with this class
		/// </summary>
		public OpenSource.UPnP.UPnPService GetUPnPService()
		{
			return service;
		}

		/// <summary>
		/// Subscribes to all of the evented state variables
		/// </summary>
		public void _subscribe(int Timeout)
		{
			// A null callback means completion is reported only through the service's OnSubscribe
			// event, which the constructor routes to _subscribe_sink.
			this.service.Subscribe(Timeout,null);
		}
		/// <summary>
		/// Returns the Device Proxy that contains this service proxy
		/// </summary>
		public OpenSource.UPnP.UPnPDevice getParentDevice()
		{
			return this.service.ParentDevice;
		}

		/// <summary>
		/// Internal callback sink for event subscriptions
		/// </summary>
		/// <param name="sender">The WelmeRenNetService that triggered the event.</param>
		/// <param name="OK">Whether the subscription was successful.</param>
		protected void _subscribe_sink(OpenSource.UPnP.UPnPService sender, bool OK)
		{
			if (OnSubscribe!=null) OnSubscribe(this,OK);
		}

		/// <summary>
		/// Internal callback sink for modifications of the state variable <i>output</i>.
		/// </summary>
		protected void output_ModifiedSink(OpenSource.UPnP.UPnPStateVariable Var, object NewValue)
		{
			// The new value passed by the sink is ignored; listeners get whatever the output
			// property reads at the time of firing.
			outputModifiedEvent.Fire(this, output);
		}

		/// <summary>
		/// Creates a new bean of the specified type.
		/// </summary>
		/// <param name="beanType">The type of the new bean, including any namespace information.</param>
		public string CreateBean(string beanType)
		{
			UPnPArgument[] Paramz = new UPnPArgument[2];
			Paramz[0] = new UPnPArgument("beanType", beanType);
			// An empty beanName is sent, and the device's reply string is returned as it is,
			// unlike the overload below that reduces the reply to a bool.
			Paramz[1] = new UPnPArgument("beanName", string.Empty);
			return (string)service.InvokeSync("CreateBean", Paramz);
		}

		public bool CreateBean(string beanType, string beanName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[2];
			Paramz[0] = new UPnPArgument("beanType", beanType);
			Paramz[1] = new UPnPArgument("beanName", beanName);
			string status = (string)service.InvokeSync("CreateBean", Paramz);
			// Only the exact reply "SUCCESS" counts as success; any other text, or a null reply,
			// gives false.
			if (status == "SUCCESS") { return true; }
			return false;
		}

		/// <summary>
		/// Creates a bean of the specified type, passing the specified metadata along.
		/// </summary>
		/// <param name="beanType">The type of bean to create, including namespace information.</param>
		/// <param name="metadata">The metadata of the new bean; when empty, a plain bean is created.</param>
		public string CreateBeanWithMetadata(string beanType, string metadata)
		{
			// Both null and empty metadata fall back to a plain create, so an "@" prefix is never
			// sent with nothing after it.
			if (string.IsNullOrEmpty(metadata)) return CreateBean(beanType);
			UPnPArgument[] Paramz = new UPnPArgument[2];
			Paramz[0] = new UPnPArgument("beanType", beanType);
			// The metadata travels in the beanName argument, marked by a leading "@"; for example
			// metadata "x=1" is sent as "@x=1".
			Paramz[1] = new UPnPArgument("beanName", "@" + metadata);
			return (string)service.InvokeSync("CreateBean", Paramz);
		}
		/// <summary>
		/// Creates a new bean of the specified type and name, positioned at the desire XY coordinates
		/// </summary>
		/// <param name="beanType">The type of bean to create, including namespace information.</param>
		/// <param name="beanName">The name of the new bean instance.</param>
		/// <param name="x">The x coordinate to position the new bean at.</param>
		/// <param name="y">The y coordinate to position the new bean at.</param>
		public string CreateBeanAtPos(string beanType, string beanName, int x, int y)
		{
			UPnPArgument[] Paramz = new UPnPArgument[4];
			Paramz[0] = new UPnPArgument("beanType", beanType);
			Paramz[1] = new UPnPArgument("beanName", beanName);
			Paramz[2] = new UPnPArgument("x", x);
			Paramz[3] = new UPnPArgument("y", y);
			return (string)service.InvokeSync("CreateBeanAtPos", Paramz);

		}

		/// <summary>
		/// Creates a link between an event of one bean, and a method of 
		/// another.
		/// </summary>
		/// <param name="source">The name of the bean instance whose event will be used.</param>
		/// <param name="srcEvent">The name of the event to link</param>
		/// <param name="destination">The name of the bean instance whose method will be used</param>
		/// <param name="dstAction">The name of the method to link</param>
		/// <param name="dstParams">The parameter names of the method to link. 
		/// Each parameter name must be delimited by a ':' (colon) character.</param>
		public void CreateLink(string source,
			string srcEvent,
			string destination,
			string dstAction,
			string dstParams)
		{
			UPnPArgument[] Paramz = new UPnPArgument[5];
			Paramz[0] = new UPnPArgument("source",source);
			Paramz[1] = new UPnPArgument("srcEvent",srcEvent);
			Paramz[2] = new UPnPArgument("destination",destination);
			Paramz[3] = new UPnPArgument("dstAction",dstAction);
			Paramz[4] = new UPnPArgument("dstParams",dstParams);
			service.InvokeSync("CreateLink",Paramz);
		}

		/// <summary>
		/// Removes the specified bean instance from the current configuration.
		/// </summary>
		/// <param name="instName">The name of the bean instance to remove</param>
		public void RemoveBean(string instName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("instName",instName);
			service.InvokeSync("RemoveBean",Paramz);
		}

		/// <summary>
		/// Removes the specified link from the current configuration
		/// </summary>
		/// <param name="linkName">The name of the link to remove</param>
		public void RemoveLink(string linkName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("linkName",linkName);
			service.InvokeSync("RemoveLink",Paramz);
		}

		/// <summary>
		/// Returns a array of bean structures representing all of the bean instances in the current configurarion.
		/// </summary>
		/// <returns>An array of beans in the container.</returns>
		public BeanStruct[] GetBeans()
		{
			UPnPArgument[] Paramz = new UPnPArgument[0];
			string Tmp = (string)service.InvokeSync("GetBeans",Paramz);
			// A null reply gives null, while an empty or all-blank reply gives an empty array;
			// callers must handle both cases.
			if (Tmp == null) return null;
			string[] S = Split(Tmp);
			if (S == null || S.Length == 0) return new BeanStruct[0];
			BeanStruct[] RetVal = new BeanStruct[S.Length];
			
			for(int i=0;i<S.Length;++i)
			{
				// Each line is expected as "name:type", for example "lamp1:Light" gives Name
				// "lamp1" and Type "Light"; a line with no colon makes tarr[1] throw.
				string[] tarr=S[i].Split(':');
				Logger.Info("GetBeans i={0} name={1} type={2}",i,tarr[0],tarr[1]);
				RetVal[i].Name = tarr[0];
				RetVal[i].Type = tarr[1];
			}
			
			return RetVal;
		}

		
		/// <summary>
		/// Returns an array containing the names of all the bean instances in the configuration.
		/// </summary>
		/// <returns>An array of bean instance names.</returns>
		public string[] GetBeanNames()
		{
			UPnPArgument[] Paramz = new UPnPArgument[0];
			return Split((string)service.InvokeSync("GetBeanNames",Paramz));
		}

		/// <summary>
		/// For a given bean instance, returns a string containing the name 
		/// of a bean type associated with the specified instance. Plans for future support 
		/// of single bean instances that implement multiple bean types.
		/// </summary>
		/// <param name="instName">The name of the bean instance to get type info from</param>
		/// <returns>The name of the bean type associated with the given bean instance.</returns>
		public string GetTypeOfBean(string instName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("instName",instName);
			return (string)service.InvokeSync("GetTypeOfBean",Paramz);
		}

		/// <summary>
		/// Returns a array of strings representing the currently loaded bean types.
		/// </summary>
		/// <returns>An array of bean type names.</returns>
		public string[] GetBeanTypes()
		{
			UPnPArgument[] Paramz = new UPnPArgument[0];

			return Split((string)service.InvokeSync("GetBeanTypes",Paramz));
		}

		/// <summary>
		/// Returns an array of all the LinkInfos objects in the configuration.
		/// </summary>
		/// <returns>string[] of link informations.</returns>
		public string[] GetLinks()
		{
			UPnPArgument[] Paramz = new UPnPArgument[0];
			return Split((string)service.InvokeSync("GetLinks",Paramz));
		}

		/// <summary>
		/// Splits a link name into its respective LinkInfos sections.
		/// </summary>
		/// <param name="linkName">The name of the link of the form:
		/// PERIOD: [Source]-[SourceEvent]__[Dest]-[DestAction]-[DestRetVal]__[CB1]_[CB2]-....</param>
		/// <returns>A LinkDescriptor structure, with the information from the link name.</returns>
		static public LinkDescriptor SplitLink(string linkName)
		{
			// Empty pieces are dropped, so doubled separators do not shift the indexes used below.
			// Part[0] is the leading period section, and parts 1 to 4 are read by position.
			string[] Part = linkName.Split(new string[] {LinkInfos.LINK_NAME_MAIN_SEPARATOR},System.StringSplitOptions.RemoveEmptyEntries);
			
			LinkDescriptor RetVal;
			
			if (Part.Length >5) //link contains callback information
			{
				// When both separators are the same, the callbacks are already split apart, and
				// everything from index 5 on is a callback.
				if (LinkInfos.LINK_NAME_MAIN_SEPARATOR == LinkInfos.LINK_NAME_CALLBACK_SEPARATOR ) //no ambigity, one split needed
				{
					RetVal.Callbacks = new string[Part.Length - 5];
					for(int i=5; i < Part.Length;i++)
						RetVal.Callbacks[i-5] = Part[i];
				}
				else
				{
					string[] splitters = new string[] {LinkInfos.LINK_NAME_CALLBACK_SEPARATOR};
					// Otherwise all callbacks sit in Part[5] and are split again with the callback
					// separator; any parts after index 5 are ignored.
					RetVal.Callbacks = Part[5].Split(splitters,System.StringSplitOptions.RemoveEmptyEntries);
				}
			}
			else
				RetVal.Callbacks = null;
							
			// Parts 1 to 4 are the source, the event, the destination and the method; a name with
			// fewer than five parts throws here.
			RetVal.Source = Part[1];
			RetVal.Event = Part[2];
			RetVal.Dest = Part[3];
			RetVal.Method = Part[4];

			return RetVal;
		}

		/// <summary>
		/// Returns an array of strings of link names with the specified instance's 
		/// name on the source side of the link.
		/// </summary>
		/// <param name="source">The instance name of of the source of the desired links.</param>
		/// <returns>An array of link names associated with the specified instance.</returns>
		public string[] GetLinksFrom(string source)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("source",source);
			return Split((string)service.InvokeSync("GetLinksFrom",Paramz));
		}

		/// <summary>
		/// Returns an array of strings of link names with the specified instance's 
		/// name on the destination side of the link.
		/// </summary>
		/// <param name="destination">The instance name of of the destination of the desired links.</param>
		/// <returns>An array of link names associated with the specified instance.</returns>
		public string[] GetLinksTo(string destination)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("destination",destination);
			return Split((string)service.InvokeSync("GetLinksTo",Paramz));
		}

		/// <summary>
		/// Returns a string array containing the names of all the bean instances
		/// that have a link with the specified bean instance name on their source side.
		/// </summary>
		/// <param name="source">The name of the instance to get the destination lists of.</param>
		/// <returns>An array of destinations linked from the specified instance</returns>
		public string[] GetBeansLinkedFrom(string source)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("source", source);
			return Split((string)service.InvokeSync("GetBeansLinkedFrom", Paramz));
		}

		/// <summary>
		/// Returns a string array containing the names of all the bean instances
		/// that have a link with the specified bean instance name on their destination side.
		/// </summary>
		/// <param name="destination">The name of the instance to get the source lists of.</param>
		/// <returns>An array of sources linked to the specified instance</returns>
		public string[] GetBeansLinkedTo(string destination)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("destination",destination);
			return Split((string)service.InvokeSync("GetBeansLinkedTo",Paramz));
		}

		/// <summary>
		/// Returns a struct array containing information about all the bean events 
		/// on the bean type specified
		/// </summary>
		/// <param name="type">The type of bean, whose events to list.</param>
		/// <returns>An array of event signature structures.</returns>
		public PortSignature[] GetTypeEvents(string type)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("type",type);
			// Split throws when the device replies with null, since there is no null check on this
			// path, unlike GetBeans.
			string[] Tmp = Split((string)service.InvokeSync("GetTypeEvents",Paramz));
			PortSignature[] RetVal = new PortSignature[Tmp.Length];
			
			for(int i=0;i< Tmp.Length;++i)
			{
				// Each line is expected as "name(t1,t2)". An event with no parameters, such as
				// "Fire()", leaves only tarr[0] and gets no types.
				string[] tarr = Tmp[i].Split(new char[] {'(',')'},System.StringSplitOptions.RemoveEmptyEntries);
				RetVal[i].Name = tarr[0];
				RetVal[i].Types = tarr.Length > 1 ? tarr[1].Split(new char[] {','},System.StringSplitOptions.RemoveEmptyEntries) : new string[0];
				
				// Events have no return value, so ReturnType is always null here.
				RetVal[i].ReturnType = null;
			}

			return RetVal;
		}

		/// <summary>
		/// Returns a struct array containing information about all the bean methods 
		/// on the bean type specified
		/// </summary>
		/// <param name="type">The type of bean, whose methods to list.</param>
		/// <returns>An array of method signature structures.</returns>
		public PortSignature[] GetTypeMethods(string type)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("type",type);
			string[] Tmp = Split((string)service.InvokeSync("GetTypeMethods",Paramz));
			PortSignature[] RetVal = new PortSignature[Tmp.Length];
			
			for(int i=0;i< Tmp.Length;++i)
			{
				// Each line is expected as "name(t1,t2):ret", for example "Set(int,string):void".
				// The colon split comes first so that the return type is separated before the
				// parentheses are split.
				string[] InfoSplit = Tmp[i].Split(new char[] {':'},System.StringSplitOptions.RemoveEmptyEntries);
				RetVal[i].ReturnType = InfoSplit[1];

				string[] funcret = InfoSplit[0].Split(new char[] {'(',')'},System.StringSplitOptions.RemoveEmptyEntries);
				RetVal[i].Name = funcret[0];
				// As with events, a method that takes no arguments leaves funcret with one entry,
				// and gets no types.
				RetVal[i].Types = funcret.Length > 1 ? funcret[1].Split(new char[] {','},System.StringSplitOptions.RemoveEmptyEntries) : new string[0];
			}

			return RetVal;
		}
		
		/// <summary>
		/// Returns a struct array containing information about all the bean properties 
		/// on the bean type specified
		/// </summary>
		/// <param name="type">The type of bean, whose properties to list.</param>
		/// <returns>An array of property signature structures.</returns>
		public PortSignature[] GetTypeProperties(string type)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("type",type);
			string[] Tmp = Split((string)service.InvokeSync("GetTypeProperties",Paramz));

			PortSignature[] RetVal = new PortSignature[Tmp.Length];
			
			for(int i=0;i< Tmp.Length;++i)
			{
				// Each line is expected as "name:type". Types stays null to mark the entry as a
				// property, not a port with parameters.
				string[] tarr = Tmp[i].Split(new char[] {':'},System.StringSplitOptions.RemoveEmptyEntries);
				RetVal[i].Name = tarr[0];
				RetVal[i].ReturnType = tarr[1];
				RetVal[i].Types = null;
			}

			return RetVal;
		}

		/// <summary>
		/// Loads the definition of the bean types specified in this assembly file immediately,
		/// and checks for an changes periodically.
		/// </summary>
		/// <param name="fileName">The full pathname of the bean type assembly to load.</param>
		public void LoadType(string fileName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("fileName",fileName);

			// The call is fire-and-forget, so load failures are not reported to the caller.
			service.InvokeAsync(	"LoadType", Paramz);
		}

		/// <summary>
		/// Removes the bean types from the list periodically checked.
		/// Please note that the bean types themselves are not removed from the current
		/// use. All instances of the bean type must be removed from the configuration.
		/// </summary>
		/// <param name="type">The type of bean definition to unload.</param>
		public void UnloadType(string type)
		{
			UPnPArgument[] Paramz = new UPnPArgument[1];
			Paramz[0] = new UPnPArgument("type",type);

			// Asynchronous like LoadType; no result or error comes back to the caller.
			service.InvokeAsync(	"UnloadType",Paramz);
		}

		/// <summary>
		/// Returns a string array of all the loaded bean type names.
		/// </summary>
		/// <returns>An array of strings containing the bean types loaded.</returns>
		public string[] GetLoadedTypes()
		{
			UPnPArgument[] Paramz = new UPnPArgument[0];

			return Split((string)service.InvokeSync("GetLoadedTypes",Paramz));
		}

		/// <summary>
		/// Gets the value in ASCII form of the bean instance's specified property.
		/// </summary>
		/// <param name="instName">The name of the bean instance to query</param>
		/// <param name="propName">The name of the property to query the value of</param>
		/// <returns>The value of the property in ASCII form.</returns>
		public string GetPropertyValue(string instName, string propName)
		{
			UPnPArgument[] Paramz = new UPnPArgument[2];
			Paramz[0] = new UPnPArgument("instName",instName);
			Paramz[1] = new UPnPArgument("propName",propName);
			return (string)service.InvokeSync("GetPropertyValue",Paramz);
		}

		/// <summary>
		/// Sets the specified bean instance's specified property to the specified value 
		/// given in ASCII form.
		/// </summary>
		/// <param name="instName">The name of the bean instance to modify.</param>
		/// <param name="propName">The name of the property to modify.</param>
		/// <param name="propValue">The value to modify the property to, given in ASCII.</param>
		/// <returns>A "SUCCESS" or "Error" string</returns>
		public string SetPropertyValue(string instName, string propName, string propValue)
		{
			UPnPArgument[] Paramz = new UPnPArgument[3];
			Paramz[0] = new UPnPArgument("instName",instName);
			Paramz[1] = new UPnPArgument("propName",propName);
			Paramz[2] = new UPnPArgument("propValue",propValue);
			return (string)service.InvokeSync("SetPropertyValue",Paramz);
		}

		/// <summary>
		/// Helper method, compares the UPnPService pointer passed to the one
		/// owned by this object.
		/// </summary>
		/// <param name="service">The UPnPService pointer to compare this object to.</param>
		/// <returns>True if they are the same, false otherwise.</returns>
		public bool IsEqualTo(OpenSource.UPnP.UPnPService service)
		{
			return (this.service == service); 
		}

		/// <summary>
		/// Helper method: splits returned strings delimited by lines
		/// </summary>
		/// <param name="text">The text to split.</param>
		/// <returns>The non-empty lines of the text.</returns>
		private string[] Split(string text)
		{
			// Splitting on CR and LF separately with RemoveEmptyEntries handles CRLF, bare LF and
			// blank lines alike; for example "a\r\n\r\nb" gives {"a","b"}.
			char[] splitters = {'\r','\n'};
			return text.Split(splitters,System.StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
