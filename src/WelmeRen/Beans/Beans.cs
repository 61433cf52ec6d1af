/*
 * Declares callback delegates for void, bool, int and string payloads, plus interfaces for a proxy
 * reporting connection state and a stoppable thread owner.
 */
namespace WelmeRen.Beans
{
    public delegate void BoolDelegateHandler(bool b);
    
    public interface IProxyBean
    {
        bool IsConnected { get; }
    }
    
    public interface IThreadCreator
    {
        void Stop();
    }
    
    public delegate void IntDelegateHandler(int i);
    
    public delegate void StringDelegateHandler(string str);
    
    public delegate void VoidDelegateHandler();
}
