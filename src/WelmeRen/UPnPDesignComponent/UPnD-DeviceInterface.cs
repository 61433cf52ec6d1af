namespace WelmeRen.UPnPDesignComponent {
using System;
using System.Collections.Generic;
using System.Text;
using OpenSource.UPnP;
using System.Xml;
using WelmeRen.ApplicationArchitecture;
using WelmeRen.Util;
    
/// <summary>
/// Describes beans that can be added to the composite model by the acceptor
/// application to be composed.
/// </summary>
public struct BeanStruct {
	/// <summary>
	/// Initializes a new instance of the <see cref="BeanStruct"/> struct.
	/// </summary>
	/// <param name="name">The name of the bean.</param>
	/// <param name="type">The type of the bean.</param>
	public BeanStruct(string name, string type) {
		Name = name;
		Type = type;
	}
	
	/// <summary>
	/// The name of the bean.
	/// </summary>
	public string Name;

    /// <summary>
    /// The type of the bean.
    /// </summary>
    public string Type;
}

/// <summary>
/// Describes links that can be created between beans of the composite model
/// by the acceptor application to be composed.
/// </summary>
public struct LinkDescriptor {
	/// <summary>
	/// Initializes a new instance of the <see cref="LinkDescriptor"/> struct.
	/// </summary>
	/// <param name="src">The name of the source bean.</param>
	/// <param name="dst">The name of the destination bean.</param>
	/// <param name="ev">The event of the link.</param>
	/// <param name="meth">The method of the link.</param>
	/// <param name="cb">The callbacks of the link.</param>
	public LinkDescriptor(string src, string dst, string ev,
			string meth, string[] cb) {
		Source = src;
		Dest = dst;
		Event = ev;
		Method = meth;
		Callbacks = cb;
	}
	
	/// <summary>
	/// The name of the source bean.
	/// </summary>
	public string Source;

	/// <summary>
	/// The name of the destination bean.
	/// </summary>
	public string Dest;

	/// <summary>
	/// The name of the event that is connected the method.
	/// </summary>
	public string Event;

	/// <summary>
	/// The name of the method which will be called as a result of the link.
	/// </summary>
	public string Method;

    /// <summary>
    /// The callbacks to be executed.
    /// </summary>
    public string[] Callbacks;
}

/// <summary>
/// Describes ports (events or methods) exported by beans that can be created by
/// the acceptor application to be composed.
/// </summary>
public struct PortSignature {
	/// <summary>
	/// Initializes a new instance of the <see cref="PortSignature"/> struct.
	/// </summary>
	/// <param name="name">The name of the port.</param>
	/// <param name="types">The types of the arguments of the port.</param>
	/// <param name="returnType">For methods, the type of the return value. If CLR void, or if this is an event, specify <code>null</code>.</param>
	public PortSignature(string name, string[] types, string returnType) {
		Name = name;
		Types = types;
		ReturnType = returnType;
	}
	
	/// <summary>
	/// The name of the port.
	/// </summary>
	public string Name;
	
	/// <summary>
	/// The types of the parameters of the port.
	/// </summary>
	public string[] Types;
	
	/// <summary>
	/// The type of the method return value, if any; if an event or void, <code>null</code>.
	/// </summary>
	public string ReturnType;
}

/// <summary>
/// Exposes a container's structure over UPnP as a root device carrying one evented service. Each
/// name given to AddMethod below matches a public method of this class, so renaming either side
/// breaks that action.
/// </summary>
public class WelmeRenNetControlDevice {
	#region Constants

	/// <summary>
	/// The device-level name of this device.
	/// </summary>
	public const String APPLI_DEVICE_NAME = "StructuralDevice";

	/// <summary>
	/// The service-level name of the service embedded in this device.
	/// </summary>
	public const String APPLI_SERVICE_NAME = "StructuralService";
	#endregion

	#region Logging

	/// <summary>
	/// Logging number.
	/// </summary>
	private uint logNum = 0;
	#endregion

	#region Protected members

	/// <summary>
	/// The UPnP root device representing this device.
	/// </summary>
	private UPnPDevice rootDevice;

	/// <summary>
	/// The UPnP service being exported by this device, for the adaptation controller to call.
	/// </summary>
	private UPnPService structuralService;

	/// <summary>
	/// The WelmeRen ACHATM designer interface to send alteration requests.
	/// </summary>
	private DesignerInterface designer;
	#endregion

	#region Constructors

	/// <summary>
	/// Creates a WelmeRenNetControlDevice.
	/// </summary>
	/// <param name="filename">The name of the container file (to display as container name)</param>
	/// <param name="designer">The WelmeRen ACHATM infrastructure designer by which to send adaptation requests</param>
	public WelmeRenNetControlDevice(string filename,
			DesignerInterface designer) {
		// Set up the designer
		this.designer = designer;

		// Create the device description itself
		rootDevice = UPnPDevice.CreateRootDevice(1800, 1.0, @"\");
		rootDevice.FriendlyName = filename + "_Structural_" + WelmeRenNetDevice.ID;
		rootDevice.Manufacturer = "ZENDAVEX Rainbow";
		rootDevice.ManufacturerURL = "https://www.containers.example/";
		rootDevice.ModelName =
				"SharpWelmeRen-" + ToolVersion.MainVersion + " Container";
		rootDevice.ModelDescription =
				"UPnP Device for compositional adaptation of WelmeRen containers";
		rootDevice.ModelNumber = ToolVersion.FullVersion + " on CLR " +
				Environment.Version;
		rootDevice.HasPresentation = false;
		// This URN is compared verbatim in WelmeRenNetController.DeviceIsContainer. Changing it
		// here alone makes controllers treat the container as an ordinary device.
		rootDevice.DeviceURN =
				"urn:welmeren-fr:device:StructuralDevice:1";
		
		// Create the UPnP service, embedded in the device
		structuralService = new UPnPService(1.0,
				APPLI_SERVICE_NAME, APPLI_SERVICE_NAME, true, this);
		
		// Add service methods
		structuralService.AddMethod("CreateBean");
		structuralService.AddMethod("CreateBeanAtPos");
		structuralService.AddMethod("CreateLink");
		structuralService.AddMethod("RemoveBean");
		structuralService.AddMethod("RemoveLink");
		structuralService.AddMethod("SetAdaptationSchema");
		structuralService.AddMethod("GetBeans");
		structuralService.AddMethod("GetBeanNames");
		structuralService.AddMethod("GetLinks");
		structuralService.AddMethod("GetADL");
		structuralService.AddMethod("GetLinksFrom");
		structuralService.AddMethod("GetLinksTo");
		structuralService.AddMethod("GetBeansLinkedFrom");
		structuralService.AddMethod("GetBeansLinkedTo");
		
		// Add type and instance management methods
		structuralService.AddMethod("GetTypeOfBean");
		structuralService.AddMethod("GetPropertyValue");
		structuralService.AddMethod("GetPropertyValues");
		structuralService.AddMethod("SetPropertyValue");
		structuralService.AddMethod("LoadType");
		structuralService.AddMethod("UnloadType");
		structuralService.AddMethod("GetLoadedTypes");
		structuralService.AddMethod("GetBeanTypes");
		structuralService.AddMethod("GetTypeEvents");
		structuralService.AddMethod("GetTypeMethods");
		structuralService.AddMethod("GetTypeProperties");
		structuralService.AddMethod("GetTypePorts");
		
		// Add the logging state variable
		UPnPStateVariable output = new UPnPStateVariable(
				"output", typeof(String), true);
		// The variable is evented, so every later SetStateVariable on it pushes the new text to
		// subscribed controllers.
		structuralService.AddStateVariable(output);
		// Starting from an empty string gives subscribers a value with no '|', which the
		// controller's parser ignores.
		structuralService.SetStateVariable("output", "");
		
		// The service is added only after all its methods and its state variable are registered.
		rootDevice.AddService(structuralService);
	}
	#endregion

	#region Public members

	/// <summary>
	/// Starts this device.
	/// </summary>
	public void Start() {
		// Subscribe to events
		designer.AppliEventInDesigner +=
				new AppliUpdate(HandleAppliEventEvent);

		// Start device
		rootDevice.StartDevice();
	}
	
	/// <summary>
	/// Starts this device with the specified port number.
	/// </summary>
	public void Start(int port) {
		// Subscribe to events
		designer.AppliEventInDesigner +=
				new AppliUpdate(HandleAppliEventEvent);

		// Start device
		if (port == 0) {
			// Port 0 falls back to the parameterless overload rather than being passed through.
			rootDevice.StartDevice();
		}
		else {
            rootDevice.StartDevice(port);
        }
	}
	
	/// <summary>
	/// Stops this device.
	/// </summary>
	public void Stop() {
		// Unsubscribe from event
		designer.AppliEventInDesigner -=
				new AppliUpdate(HandleAppliEventEvent);
	
		// Stop device
		rootDevice.StopDevice();
	}
	
	#region Structural meta-object adaptation

	/// <summary>
	/// Creates a bean instance by type, giving it a name.
	/// </summary>
	/// <param name="beanType">The full name type (with namespace) to create a
	/// bean instance of.</param>
	/// <param name="beanName">The name that should be given the instance, or
	/// <code>null</code> or empty for a composer-defined name</param>
	public string CreateBean(String beanType, String beanName) {
		// When no position is requested, the bean is created at (0, 0).
		return CreateBeanAtPos(beanType, beanName, 0, 0);
	}

	/// <summary>
	/// There are three naming cases. A name starting with '@' is passed to the designer unchanged,
	/// the position is announced with a null name, and the name the designer assigned is returned.
	/// Any other non-empty name is announced as given, and the result is "SUCCESS" only if the
	/// created instance carries exactly that name, otherwise "ERROR". A null or empty name sends
	/// null to the designer and returns the assigned name.
	/// </summary>
	public string CreateBeanAtPos(String beanType, String beanName, Int32 x, Int32 y) {
		
		if(!String.IsNullOrEmpty(beanName)) {
		
			switch(beanName[0]) {
				case '@':
					String serialnumber = null;
					// The position is announced before the bean is created, so
					// BeanPositionRequested handlers see it ahead of the creation.
					OnCreateNewBeanPositionChanged(serialnumber, x, y);
					return designer.CreateNewBean(beanType, beanName).Name;
				default:
					OnCreateNewBeanPositionChanged(beanName, x, y);
					InstanceInfos instanceInfos = designer.CreateNewBean(
							beanType, beanName);
					// A designer that renamed the instance, or returned null, counts as failure.
					if(instanceInfos != null && instanceInfos.Name == beanName) {
						return "SUCCESS";
					}
					return "ERROR";
			}
		} else {
			String serialnumber = null;
			OnCreateNewBeanPositionChanged(serialnumber, x, y);
			return designer.CreateNewBean(beanType, null).Name;
		}
	}
	
	/// <summary>
	/// Creates a link by event and destination.
	/// </summary>
	/// <param name="source">The instance name of the bean from which the
	/// event should raise the link.
	/// </param>
	/// <param name="srcEvent">The event to create a link on</param>
	/// <param name="destination">The instance name of the bean on which to
	/// invoke the destination method.
	/// </param>
	/// <param name="dstAction">The method to invoke on the destination.
	/// </param>
	/// <param name="dstParams">The '|'-separated callbacks of the link, or an empty string.
	/// </param>
	public void CreateLink(String source, String srcEvent,
			String destination, String dstAction, String dstParams) {
		string[] paramArray;
		// An empty string yields null rather than an array holding one empty callback. Otherwise
		// empty pieces are kept, so "a||b" gives three entries with an empty middle one.
		paramArray = dstParams.Length > 0 ? dstParams.Split('|') : null;
		designer.CreateLink(source, srcEvent, destination, dstAction, paramArray);
	}

	/// <summary>
	/// Removes a bean instance.
	/// </summary>
	/// <param name="instName">The name of the instance to remove.</param>
	public void RemoveBean(String instName) {
		designer.RemoveBean(instName);
	}

	/// <summary>
	/// Removes a link.
	/// </summary>
	/// <param name="linkName">The name of the link to remove.</param>
	public void RemoveLink(String linkName) {
		designer.RemoveLink(linkName);
	}

	/// <summary>
	/// Imports an adaptation schema wholesale.
	/// </summary>
	/// <param name="adaptDescr">The XML-formatted adaptation schema string.</param>
	public void SetAdaptationSchema(String adaptDescr) {
		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the schema are not fetched.
		doc.XmlResolver = null;
		// Dropping whitespace-only text nodes keeps indentation out of ChildNodes, which the link
		// step counts.
		doc.PreserveWhitespace = false;
		try {
			doc.LoadXml(adaptDescr);
			// Check validity of the schema...
			XmlNodeList schema = doc.SelectNodes("/adaptation_schema");
			if (schema == null || schema.Count == 0) {
				// Not an adaptation schema!
				return;
			}

			// Step 1. Wipe arch (delete links, then delete beans).
			XmlNodeList changes = doc.SelectNodes(
					"/adaptation_schema/unlink");
			foreach (XmlNode change in changes) {
				try {
					RemoveLink(change.Attributes["name"].Value);
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine(e.StackTrace);
				}
			}
			changes = doc.SelectNodes("/adaptation_schema/delete");
			foreach (XmlNode change in changes) {
				try {
					RemoveBean(change.Attributes["name"].Value);
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine(e.StackTrace);
				}
			}
			
			// Step 2. Create beans defined in fresh architecture.
			changes = doc.SelectNodes("/adaptation_schema/instance");
			foreach (XmlNode change in changes) {
				String type_change = change.Attributes["type"].Value;
				String name_change = change.Attributes["name"].Value;
				try {
					designer.CreateNewBean(type_change, name_change);
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine(e.StackTrace);
				}
			}
			
			// Step 3. Create links.
			changes = doc.SelectNodes("/adaptation_schema/link");
			foreach (XmlNode change in changes) {
				// Links with fewer than four child nodes are skipped silently; source, event,
				// destination and method are the four read below.
				if (change.ChildNodes == null || change.ChildNodes.Count < 4) {
					continue;
				}
				string source = change["source"].InnerText;
				string eventname = change["event"].InnerText;
				string destination = change["destination"].InnerText;
				string method = change["method"].InnerText;
				
				string[] callbacks = null;
				// Callbacks are optional. When they are absent or empty, the link gets null rather
				// than an empty array.
				if (change.SelectSingleNode("./callbacks") != null) {
					string tmp = change["callbacks"].InnerText;
					if (!String.IsNullOrEmpty(tmp)) {
						// Unlike CreateLink, empty pieces are dropped here, so "a||b" gives two
						// callbacks.
						callbacks = tmp.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					}
				}
				
				try {
					designer.CreateLink(
							source, eventname,
							destination, method, callbacks);
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine(e.StackTrace);
				}
			}

			// Done!
		} catch (Exception e) {
			// Changes applied before the failure stay in place; nothing is rolled back.
			Logger.Error("Error importing adaptation schema: {0}\r\n{1}", e.Message, e.StackTrace);
		}
	}
	#endregion

	#region Structural meta-object introspection

	/// <summary>
	/// Names all beans in this container.
	/// </summary>
	/// <returns>A (possibly empty) list of the names of all beans in this, one per line.</returns>
	public String GetBeanNames() {
		return ConcatenateStrings(designer.ListInstances());
	}

	/// <summary>
	/// Types all beans in this container.
	/// </summary>
	/// <returns>A (possibly empty) list of instances in the container
	/// &mdash; as colon-separated pairs, one per line.
	/// </returns>
	public String GetBeans() {
		// Column 0 holds the instance name and column 1 its type. This gives lines such as
		// "clock1:WelmeRen.Timers.AlarmClock" with no trailing line break; an empty array yields
		// "".
		String[,] instances = designer.ListInstancesAndTypes();
		StringBuilder retval = new StringBuilder();
		for(int i = 0; i < instances.GetLength(0); i++) {
			if(i != 0) {
				retval.AppendLine();
			}
			retval.AppendFormat("{0}:{1}", instances[i, 0], instances[i, 1]);
		}
		return retval.ToString();
	}
	/// <summary>
	/// Names all links in this.
	/// </summary>
	/// <returns>The names of all links in this, one per line.</returns>
	public String GetLinks() {
		return ConcatenateStrings(designer.ListLinks());
	}

	/// <summary>
	/// Exports an ADL representation of the structure of this container
	/// </summary>
	/// <returns>An ADL-format string</returns>
	public string GetADL() {
		StringBuilder retval = new StringBuilder(1000);
		retval.Append(String.Format("<WCOMPADL version=\"{0}\">\r\n", "1"));
		string[] beantypes = designer.ListBeanTypes();
		foreach(string beantype in beantypes) {
			retval.AppendFormat("\t<type name=\"{0}\">\r\n", beantype);
			foreach(string method in designer.ListTypeMethods(beantype)) {
				retval.AppendFormat("\t\t<method signature=\"{0}\" />\r\n", method);
			}
			foreach(string eh in designer.ListTypeEvents(beantype)) {
				retval.AppendFormat("\t\t<event signature=\"{0}\" />\r\n", eh);
			}
			retval.AppendFormat("\t</type>\r\n");
		}
		string[,] beans = designer.ListInstancesAndTypes();
		for(int i = 0; i < beans.GetLength(0); i++) {
			// Column order is read swapped relative to GetBeans: the type comes from column 1 and
			// the name from column 0.
			retval.AppendFormat("\t<instance type=\"{0}\" name=\"{1}\" />\r\n", beans[i, 1], beans[i, 0]);
		}
		string[] links = designer.ListLinks();
		for(int i = 0; i < links.Length; i++) {
			retval.AppendFormat("\t<link name=\"{0}\" />\r\n", links[i]);
		}
		retval.AppendFormat("</WCOMPADL>");
		return retval.ToString();
	}
	
	/// <summary>
	/// Identifies all links originating from a specified instance.
	/// </summary>
	/// <param name="source">The source bean instance name to filter by</param>
	/// <returns>All instance names of links originating from
	/// <paramref name="source"/></returns>
	public String GetLinksFrom(String source) {
		return ConcatenateStrings(designer.ListLinksFrom(source));
	}
	
	/// <summary>
	/// Identifies all links destined to a specified instance.
	/// </summary>
	/// <param name="destination">The destination bean instance name to filter
	/// by</param>
	/// <returns>All instance names of links destined to
	/// <paramref name="destination"/></returns>
	public String GetLinksTo(String destination) {
		return ConcatenateStrings(designer.ListLinksTo(destination));
	}

	/// <summary>
	/// Identifies all beans which are targets of links originating from a specified bean.
	/// </summary>
	/// <param name="source">The source bean name to filter by</param>
	public String GetBeansLinkedFrom(String source) {
		return ConcatenateStrings(designer.ListLinkedBeansFrom(source));
	}

	/// <summary>
	/// Identifies all beans which are sources of links destined to a specified bean.
	/// </summary>
	/// <param name="destination">The destination bean name to filter by</param>
	public String GetBeansLinkedTo(String destination) {
		return ConcatenateStrings(designer.ListLinkedBeansTo(destination));
	}
	#endregion

	#region Type management control methods
	/// <summary>
	/// Gets the type of an initialized bean.
	/// </summary>
	/// <param name="instName">The instance name of the bean.</param>
	/// <returns>The complete type name of the bean, e.g. <code>WelmeRen.Timers.AlarmClock</code></returns>
	public string GetTypeOfBean(String instName) {
		return designer.GetTypeOfBean(instName);
	}

	/// <summary>
	/// Gets the value of a bean's property.
	/// </summary>
	/// <param name="instName">The bean instance.</param>
	/// <param name="propName">The name of the property.</param>
	/// <returns>The value of the property.</returns>
	public string GetPropertyValue(String instName, String propName) {
		return designer.GetPropertyValue(instName, propName);
	}

	/// <summary>
	/// Gets the values of beans' properties.
	/// </summary>
	/// <param name="instName">The bean instance.</param>
	public string GetPropertyValues(string instName) {
		return designer.GetBeanPropertyValues(instName);
	}

	/// <summary>
	/// Sets the value of a bean's property.
	/// </summary>
	/// <param name="instName">The bean instance.</param>
	/// <param name="propName">The name of the property.</param>
	/// <param name="propValue">The new value of the property.</param>
	/// <returns>"SUCCESS", or "Error" when the value could not be set.</returns>
	public string SetPropertyValue(String instName, String propName, String propValue) {
		return designer.SetBeanPropertyValue(instName, propName, propValue);
	}

	/// <summary>
	/// Loads a type from a specified assembly or container directory.
	/// </summary>
	/// <param name="fileName">The fully qualified path and name of the file to load.</param>
	public void LoadType(string fileName) {
		designer.LoadType(fileName);
	}

	/// <summary>
	/// Unloads a loaded bean type.
	/// </summary>
	/// <param name="type">The fully qualified type name of the bean to unload.</param>
	public void UnloadType(string type) {
		designer.UnloadType(type);
	}

	/// <summary>
	/// Lists the loaded bean types.
	/// </summary>
	/// <returns>A list of loaded bean type names.</returns>
	public string GetLoadedTypes() {
		return designer.GetLoadedTypes();
	}
	#endregion
	
	#region Type introspection methods

	/// <summary>
	/// Lists the names of all registered beans.
	/// </summary>
	/// <returns>A (possibly empty) list of fully qualified class names.</returns>
	public string GetBeanTypes() {
		return ConcatenateStrings(designer.ListBeanTypes());
	}

	/// <summary>
	/// Lists the names of all registered events for the specified bean type.
	/// </summary>
	/// <param name="type">The full name type (with namespace) to know the list of events for.</param>
	/// <returns>A (possibly empty) list of event names, one per line, of the specified bean type</returns>
	public string GetTypeEvents(string type) {
		return ConcatenateStrings(designer.ListTypeEvents(type));
	}

	/// <summary>
	/// Lists the names of all registered methods for the specified bean type.
	/// </summary>
	/// <param name="type">The full name type (with namespace) to know the list of methods for.</param>
	/// <returns>A (possibly empty) list of method names, one per line, of the specified bean type</returns>
	public string GetTypeMethods(string type) {
		return ConcatenateStrings(designer.ListTypeMethods(type));
	}

	/// <summary>
	/// Lists the names of all registered properties for the specified bean type.
	/// </summary>
	/// <param name="type">The full name type (with namespace) to know the list of properties for.</param>
	/// <returns>A (possibly empty) list of property names, one per line, of the specified bean type</returns>
	public string GetTypeProperties(string type) {
		return ConcatenateStrings(designer.GetTypeProperties(type));
	}
	
	/// <summary>
	/// Lists all the registered events, methods and properties for the specified bean type.
	/// </summary>
	/// <param name="type">The full name type (with namespace) to know the list
	/// of events, methods and properties for.</param>
	/// <returns>A (possibly empty) list of methods, events and properties names, one per
	/// line with a section header, of the specified bean type</returns>
	public String GetTypePorts(String type) {
		// Each section is one of the single-type listings, so an empty listing leaves its header
		// followed by a blank line.
		return string.Format("METHODS:\r\n{0}\r\nEVENTS:\r\n{1}\r\nPROPERTIES:\r\n{2}",
				GetTypeMethods(type), GetTypeEvents(type), GetTypeProperties(type));
	}
	#endregion
	#endregion
	
	#region Event handling
	
	/// <summary>
	/// A delegate to indicate that someone (specifically, the structural
	/// controller, if any) has requested the location to create a new bean
	/// instance.
	/// </summary>
	/// <param name="instName">The name of the instance to create; it could be
	/// <code>null</code>.</param>
	/// <param name="x">The requested x position of the instance.</param>
	/// <param name="y">The requested y position of the instance.</param>
	public delegate void SetCreateBeanPositionDel(String instName, Int32 x, Int32 y);
	
	/// <summary>
	/// Triggered whenever someone (specifically, the structural controller)
	/// requests the location to create a new bean instance.
	/// </summary>
	public event SetCreateBeanPositionDel BeanPositionRequested;

	#region Notification of changes in the structural model

	/// <summary>
	/// Handles event that notifies WelmeRenNetControlDevice of a change in the WelmeRen structure.
	/// </summary>
	private void HandleAppliEventEvent(object x, AppliUpdateEventArgs e) {
		// Published values take the form "counter|KIND|field[|field]", e.g.
		// "7|NEW_BEAN|clock1|WelmeRen.Timers.AlarmClock". The controller reads the kind from field
		// 1, names from field 2 and the type from field 3, so this layout must stay in step with
		// it.
		string toDisplay = null;
		// Changes not listed here leave toDisplay null, are not published and do not advance
		// logNum, so published counters stay consecutive.
		switch(e.Change) {
			case AppliChange.NEW_BEAN:
				toDisplay = String.Format("{0}|NEW_BEAN|{1}|{2}", ++logNum, e.Instance.Name,
						e.Instance.BeanInfos.BeanType.FullName);
				break;
			case AppliChange.DEL_BEAN:
				toDisplay = String.Format("{0}|DEL_BEAN|{1}", ++logNum, e.Instance.Name);
				break;
			case AppliChange.NEW_LINK:
				toDisplay = String.Format("{0}|NEW_LINK|{1}", ++logNum, e.Link.Name);
				break;
			case AppliChange.DEL_LINK:
				toDisplay = String.Format("{0}|DEL_LINK|{1}", ++logNum, e.Link.Name);
				break;
			case AppliChange.ERROR:
				toDisplay = String.Format("{0}|ERROR|{1}", ++logNum, e.Message);
				break;
			case AppliChange.NOTICE:
				toDisplay = String.Format("{0}|NOTICE|{1}", ++logNum, e.Message);
				break;
			case AppliChange.TYPE_LOAD:
				toDisplay = String.Format("{0}|TYPE_LOAD|{1}", ++logNum, e.Message);
				break;
			case AppliChange.TYPE_UNLOAD:
				toDisplay = String.Format("{0}|TYPE_UNLOAD|{1}", ++logNum, e.Message);
				break;
		}
		if (toDisplay != null) {
			Logger.Info(toDisplay);
			// Only the published copy is HTML-encoded; the log gets the raw text. Encoding leaves
			// '|' untouched, so field splitting on the controller side still works.
			toDisplay = System.Web.HttpUtility.HtmlEncode(toDisplay);
			structuralService.SetStateVariable("output", toDisplay);
		}
	}
	#endregion

	/// <summary>
	/// Called when a new bean instance is about to be created, to notify
	/// the position requested for it.
	/// </summary>
	/// <param name="instName">The name of the instance to create;
	/// may be <code>null</code>.</param>
	/// <param name="x">The x position at which to create the instance.
	/// </param>
	/// <param name="y">The y position at which to create the instance.
	/// </param>
	private void OnCreateNewBeanPositionChanged(String instName, Int32 x, Int32 y) {
		// With no subscriber, the position request is dropped.
		if (BeanPositionRequested != null) {
			BeanPositionRequested(instName, x, y);
		}
	}
	#endregion
	#region Auxiliary functions

	/// <summary>
	/// Concatenates an array of strings, one per line.
	/// </summary>
	/// <param name="strs">The strings to concatenate.</param>
	/// <returns>The input strings, joined.</returns>
	private String ConcatenateStrings(String[] strs) {
		// A null array gives "". A separator is added only once something has been written, so
		// leading null or empty entries vanish while later ones leave a blank line. For example,
		// {null, "a", null, "b"} gives "a", an empty line, then "b".
		if (strs == null) {
			return String.Empty;
		}
		StringBuilder retval = new StringBuilder();
		foreach (string s in strs) {
			if (retval.Length != 0) {
				retval.AppendLine();
			}
			if (s != null) {
				retval.Append(s);
			}
		}
		return retval.ToString();
	}

	/// <summary>
	/// This follows the same joining rule as the array overload, for the designer's linked lists.
	/// </summary>
	private string ConcatenateStrings(LinkedList<string> interestingInstances) {
		StringBuilder retval = new StringBuilder();
		foreach (string s in interestingInstances) {
			if (retval.Length != 0) {
				retval.AppendLine();
			}
			retval.Append(s);
		}
		return retval.ToString();
	}



	#endregion

}
}
