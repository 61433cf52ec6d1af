/*
 * Discovers UPnP devices through a smart control point and separates WelmeRen structural
 * containers from other devices, routing each kind to its own added or removed handler. Container
 * services are wrapped once and kept in a static registry keyed by unique device name, which is
 * shared with every controller instance, as is the selected service. For each container the
 * controller subscribes to the "output" state variable and parses each pipe-separated change
 * message into bean, link and type callbacks. Handlers are plain fields set through setter
 * methods, and each raise method skips a null handler, so handlers set after construction only see
 * events reported after they are set.
 */
using System;
using OpenSource.UPnP;
using System.Collections.Generic;
using WelmeRen.Util;

namespace WelmeRen.UPnPDesignComponent {
/// Returns an (extensible) wrapper for all UPnP ACHATM controller actions
public class WelmeRenNetController {

    public delegate void LogHandler(string message);
    public delegate void LogErrorHandler(String message);
    public delegate void OnAddedDevice(UPnPSmartControlPoint sender, UPnPDevice device);
    public delegate void OnRemovedDevice(UPnPSmartControlPoint sender, UPnPDevice device);
    public delegate void OnAddedWelmeRenStructuralDevice(UPnPSmartControlPoint sender, UPnPDevice device);
    public delegate void OnRemovedWelmeRenStructuralDevice(UPnPSmartControlPoint sender, UPnPDevice device);
    public delegate void Container_Event(WelmeRenNetService serviceNumber, string newvalue);
    public delegate void Container_NewBean(WelmeRenNetService serviceNumber, string instanceName, string typeName);
    public delegate void Container_DelBean(WelmeRenNetService serviceNumber, string instanceName);
    public delegate void Container_Link(WelmeRenNetService serviceNumber, string linkName);
    public delegate void Container_Type(WelmeRenNetService serviceNumber, string typeName);

    /// <summary>
    /// Shared by every controller instance: HandleAddedDevice adds a wrapper under the device's
    /// unique name and HandleRemovedDevice removes and disposes it, so one container keeps a single
    /// wrapper however many controllers see it.
    /// </summary>
    private static Dictionary<string, WelmeRenNetService> allServices = new Dictionary<string, WelmeRenNetService>();

    private LogHandler logger;
    private LogErrorHandler errorLogger;
    private OnAddedDevice handlerOnAddedDevice;
    private OnRemovedDevice handlerOnRemovedDevice;
    private OnAddedWelmeRenStructuralDevice handlerOnAddedWelmeRenStructuralDevice;
    private OnRemovedWelmeRenStructuralDevice handlerOnRemovedWelmeRenStructuralDevice;
    private Container_Event handlerOnContainer_Event;
    private Container_NewBean handlerOnContainer_NewBean;
    private Container_DelBean handlerOnContainer_DelBean;
    private Container_Link handlerOnContainer_NewLink;
    private Container_Link handlerOnContainer_DelLink;
    private Container_Type handlerOnContainer_LoadType;
    private Container_Type handlerOnContainer_UnloadType;
    private UPnPSmartControlPoint scp;
    /// <summary>
    /// When false, containers are still registered and subscribed, but their output changes never
    /// reach s_OnStateVariable_output, so none of the Container_* handlers fire.
    /// </summary>
    protected bool subscribeToContainers = true;

    public WelmeRenNetController()
        : this(true) {
    }

    /// <summary>
    /// The discovery handlers are attached before Rescan so that devices reported by the rescan go
    /// through HandleAddedDevice.
    /// </summary>
    public WelmeRenNetController(bool subscribeToContainersEvents) {
        subscribeToContainers = subscribeToContainersEvents;
        scp = new UPnPSmartControlPoint();
        scp.OnAddedDevice += new UPnPSmartControlPoint.DeviceHandler(this.HandleAddedDevice);
      scp.OnRemovedDevice += new UPnPSmartControlPoint.DeviceHandler(this.HandleRemovedDevice);
      Rescan();
    }

    public void SetLogger(LogHandler logHandler) {
        logger = logHandler;
    }

    public void SetErrorLogger(LogErrorHandler logErrorHandler) {
        errorLogger = logErrorHandler;
    }

    public virtual void SetOnAddedDeviceHandler(OnAddedDevice onAddedDeviceHandler) {
        handlerOnAddedDevice = onAddedDeviceHandler;
  }

    public virtual void SetOnRemovedDeviceHandler(OnRemovedDevice onRemovedDeviceHandler) {
        handlerOnRemovedDevice = onRemovedDeviceHandler;
  }

    public virtual void SetOnAddedWelmeRenStructuralHandler(OnAddedWelmeRenStructuralDevice onAddedWelmeRenStructuralHandler) {
        handlerOnAddedWelmeRenStructuralDevice = onAddedWelmeRenStructuralHandler;
  }

    public virtual void SetOnRemovedWelmeRenStructuralHandler(OnRemovedWelmeRenStructuralDevice onRemovedWelmeRenStructuralHandler) {
        handlerOnRemovedWelmeRenStructuralDevice = onRemovedWelmeRenStructuralHandler;
  }

    public void SetLogEventHandler(Container_Event logEventHandler) {
    handlerOnContainer_Event = logEventHandler;
  }

    public void SetNewBeanHandler(Container_NewBean handler) {
    handlerOnContainer_NewBean = handler;
  }

    public void SetDelBeanHandler(Container_DelBean handler) {
    handlerOnContainer_DelBean = handler;
  }

    public void SetNewLinkHandler(Container_Link handler) {
    handlerOnContainer_NewLink = handler;
  }

    public void SetDelLinkHandler(Container_Link handler) {
    handlerOnContainer_DelLink = handler;
  }

    public void SetTypeLoadHandler(Container_Type handler) {
    handlerOnContainer_LoadType = handler;
  }

    public void SetTypeUnloadHandler(Container_Type handler) {
    handlerOnContainer_UnloadType = handler;
  }

    /// <summary>
    /// Returns a copy of the registry values, so callers can iterate or change the list without
    /// altering the registry itself.
    /// </summary>
    public static List<WelmeRenNetService> getAllServices() {
        return new List<WelmeRenNetService>(allServices.Values);
    }

    public List<WelmeRenNetService> Services {
        get { return new List<WelmeRenNetService>(allServices.Values); }
    }

    /// <summary>
    /// Static like the registry, so one selection is seen by all controller instances;
    /// HandleRemovedDevice clears it when its container leaves.
    /// </summary>
    private static WelmeRenNetService selectedService;

    /// <summary>
    /// Définit le service WelmeRen actuellement sélectionné
    /// dans l'environnement (typiquement un acceptor WelmeRen)
    /// </summary>
    public static void setSelectedService(String uniqDeviceName) {
        // The dictionary indexer throws KeyNotFoundException for a name not in the registry;
        // passing null clears the selection.
        selectedService = (uniqDeviceName != null) ? allServices[uniqDeviceName] : null;
    }

    public static WelmeRenNetService getSelectedService() {
      return selectedService;
    }

    public void Rescan() {
      scp.Rescan();
    }

    public void ForceDisposeDevice(UPnPDevice d) {
      scp.ForceDisposeDevice(d);
    }


    private void HandleAddedDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (DeviceIsContainer(sender, device)) {
            Print("WelmeRen Container found (" + device.FriendlyName
                    + ")");
            // A container that another controller already registered keeps its one service.
            WelmeRenNetService s;
            if (!allServices.TryGetValue(device.UniqueDeviceName, out s)) {
                s = new WelmeRenNetService(device.GetService("StructuralService"));
                allServices.Add(device.UniqueDeviceName, s);
            }
            // Runs on every add, including when the wrapper was reused from the registry, so the
            // subscription is renewed for the newly seen device.
            s._subscribe(300);
            if (subscribeToContainers) {
                s.OnStateVariable_output += new WelmeRenNetService.StateVariableModifiedHandler_output(s_OnStateVariable_output);
            }
            // Raised only after the wrapper is registered, so the handler can already find the
            // service in Services or select it by unique name.
            RaiseAddedWelmeRenStructuralDevice(sender, device);
        }
        else {
            Print("Device found (" + device.FriendlyName + ")");
            RaiseAddedDevice(sender, device);
        }
    }

    private void HandleRemovedDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (DeviceIsContainer(sender, device)) {
            Print("WelmeRen Container exited (" + device.FriendlyName + ")");
            // Raised before the cleanup below, so the handler still sees the service in the
            // registry and as the selection.
            RaiseRemovedWelmeRenStructuralDevice(sender, device);
            UPnPService service = device.GetService("StructuralService");

            WelmeRenNetService s = null;
            // The wrapper is found by comparing its service field with the device's
            // StructuralService reference rather than by dictionary key; iterating the copy
            // returned by getAllServices keeps the later Remove from disturbing the loop.
            foreach (WelmeRenNetService ws in getAllServices()) {
                if (ws.service == service) {
                    s = ws;
                    break;
                }
            }
            if (s == selectedService) {
              selectedService = null;
            }
            allServices.Remove(device.UniqueDeviceName);
            if (s != null) s.Dispose();
        }
        else {
    Print("Device exited (" + device.FriendlyName + ")");
            RaiseRemovedDevice(sender, device);
        }
    }

    /// <summary>
    /// A device counts as a container only if its URN matches exactly and it exposes a
    /// StructuralService; a matching URN without that service is reported through ErrorPrint and
    /// treated as an ordinary device by both discovery handlers.
    /// </summary>
    public bool DeviceIsContainer(UPnPSmartControlPoint sender, UPnPDevice device) {
        bool DeviceIdentificationCorrect = device.DeviceURN == "urn:welmeren-fr:device:StructuralDevice:1";
        if (DeviceIdentificationCorrect) {
            if (device.GetService(@"StructuralService") == null) {
                ErrorPrint("Bad WelmeRen Container (no matching service for device) !");
                return (false);
            } else
                return (true);
        } else {
            return (false);
        }
    }

    /// <summary>
    /// Parses values shaped "counter|KIND|arg|arg": for
    /// "7|NEW_BEAN|clock1|WelmeRen.Timers.AlarmClock", tmsg[1] is "NEW_BEAN", tmsg[2] the instance
    /// name and tmsg[3] the type name.
    /// </summary>
    void s_OnStateVariable_output(WelmeRenNetService sender, string newValue) {
        // The raw value goes to the log handler first, and an exception thrown there is logged so
        // that parsing and the specific callbacks still run.
        try {
        eventPrintln(sender, newValue);
        } catch(Exception e) {
            Logger.Error(e.Message);
        }
        string[] tmsg = newValue.Split('|');
        // A value with no '|', such as an empty string, splits into one element and is only passed
        // to the log handler.
        if (tmsg.Length == 1) {
            return;
        }
        WelmeRenNetService number = sender;
        switch (tmsg[1]) {
            case "NEW_BEAN":
                string type = tmsg[3];
                string name = tmsg[2];
                Logger.Info("New Bean: {0} ({1})", name, type);
                OnContainer_NewBean(number, name, type);
                return;
            case "DEL_BEAN":
                name = tmsg[2];
                Logger.Info("Remove Bean: {0}", name);
                OnContainer_DelBean(number, name);
                return;
            case "NEW_LINK":
                name = tmsg[2];
                Logger.Info("New Link: {0}", name);
                OnContainer_NewLink(number, name);
                return;
            case "DEL_LINK":
                name = tmsg[2];
                Logger.Info("Remove Link: {0}", name);
                OnContainer_DelLink(number, name);
                return;
            case "TYPE_LOAD":
                string typeName = tmsg[2];
                Logger.Info("Load Type: {0}", typeName);
                OnContainer_LoadType(number, typeName);
                return;
            case "TYPE_UNLOAD":
                typeName = tmsg[2];
                Logger.Info("Unload Type: {0}", typeName);
                OnContainer_UnloadType(number, typeName);
                return;
            // ERROR and NOTICE messages land here too: "3|NOTICE|ready" logs "Not handled event:
            // NOTICE|ready", while "3|X" has no argument and logs only "X".
            default:
                if (tmsg.Length > 2) {
                    Logger.Error("Not handled event: {0}|{1}", tmsg[1], tmsg[2]);
                }
                else {
                    Logger.Error("Not handled event: {0}", tmsg[1]);
                }
                return;
        }
    }

    /// <summary>
    /// Messages are dropped when no logger has been set through SetLogger.
    /// </summary>
    protected void Print(string str) {
        if (logger != null) logger(str);
    }

    /// <summary>
    /// Messages are dropped when no error logger has been set; DeviceIsContainer reports malformed
    /// containers through this.
    /// </summary>
    protected void ErrorPrint(string str) {
        if (errorLogger != null) errorLogger(str);
    }

    private void RaiseAddedDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (handlerOnAddedDevice != null)
            handlerOnAddedDevice(sender, device);
    }

    private void RaiseRemovedDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (handlerOnRemovedDevice != null)
            handlerOnRemovedDevice(sender, device);
    }

    private void RaiseAddedWelmeRenStructuralDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (handlerOnAddedWelmeRenStructuralDevice != null)
            handlerOnAddedWelmeRenStructuralDevice(sender, device);
    }

    private void RaiseRemovedWelmeRenStructuralDevice(UPnPSmartControlPoint sender, UPnPDevice device) {
        if (handlerOnRemovedWelmeRenStructuralDevice != null)
            handlerOnRemovedWelmeRenStructuralDevice(sender, device);
    }

    /// <summary>
    /// Receives every output value unparsed, including kinds the switch in s_OnStateVariable_output
    /// does not handle.
    /// </summary>
    protected void eventPrintln(WelmeRenNetService serviceNumber, string newvalue) {
        if (handlerOnContainer_Event != null) {
      handlerOnContainer_Event(serviceNumber, newvalue);
        }
    }

    /// <summary>
    /// Arguments arrive in instance-then-type order, the reverse of their order in the message
    /// fields.
    /// </summary>
    private void OnContainer_NewBean(WelmeRenNetService serviceNumber, string instanceName, string typeName) {
        if (handlerOnContainer_NewBean != null) {
      handlerOnContainer_NewBean(serviceNumber, instanceName, typeName);
        }
    }

    private void OnContainer_DelBean(WelmeRenNetService serviceNumber, string instanceName) {
        if (handlerOnContainer_DelBean != null) 
        {
      handlerOnContainer_DelBean(serviceNumber, instanceName);
        }
    }

    private void OnContainer_NewLink(WelmeRenNetService serviceNumber, string linkName) {
        if (handlerOnContainer_NewLink != null) {
      handlerOnContainer_NewLink(serviceNumber, linkName);
    }
  }

    private void OnContainer_DelLink(WelmeRenNetService serviceNumber, string linkName) {
        if (handlerOnContainer_DelLink != null) {
      handlerOnContainer_DelLink(serviceNumber, linkName);
    }
  }

    private void OnContainer_LoadType(WelmeRenNetService serviceNumber, string typeName) {
        if (handlerOnContainer_LoadType != null) {
      handlerOnContainer_LoadType(serviceNumber, typeName);
    }
  }

    private void OnContainer_UnloadType(WelmeRenNetService serviceNumber, string typeName) {
        if (handlerOnContainer_UnloadType != null) {
      handlerOnContainer_UnloadType(serviceNumber, typeName);
    }
  }
  }
}
