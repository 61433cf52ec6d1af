/*
 * Declares kinds of change to an application's beans, links and types, kinds of change to an
 * instance, delegate signatures for both update notifications, and a classification of methods by
 * accessor role.
 */
namespace WelmeRen.ApplicationArchitecture
{
    public enum AppliChange : int
    {
        NEW_BEAN = 0,
        NEW_LINK = 1,
        DEL_BEAN = 2,
        DEL_LINK = 3,
        CANCEL_LINK = 4,
        ERROR = 5,
        NOTICE = 6,
        TYPE_LOAD = 7,
        TYPE_UNLOAD = 8
    }
    
    public delegate void AppliUpdate(object sender, 
        AppliUpdateEventArgs args);
    
    public enum InstChange : int
    {
        NEW_NAME = 0,
        NEW_PARENT = 1,
        NEW_VISIBILITY = 2
    }
    
    public delegate void InstUpdate(object sender, 
        InstUpdateEventArgs args);
    
    /// <summary>
    /// Separates plain methods from property getter and setter accessors and event add and remove
    /// accessors.
    /// </summary>
    public enum MethodType : int
    {
        Simple = 0,
        PropertySetter = 1,
        PropertyGetter = 2,
        EventAdder = 3,
        EventRemover = 4
    }
}
