/*
 * Declares probe contracts: an input probe that changes a UPnP service's device interface for a
 * named bean, and an output probe that emits text messages through an event.
 */
namespace WelmeRen.UPnPProbes
{
    public interface IInputProbe
    {
        void ModifyDeviceInterface(OpenSource.UPnP.UPnPService 
            relatedService, string beanName);
    }
    
    public interface IOutputProbe
    {
        void Output(string message);
        
        event ProbeOutputDelegate ProbeEvent;
    }
    
    public delegate void ProbeOutputDelegate(string data);
}
