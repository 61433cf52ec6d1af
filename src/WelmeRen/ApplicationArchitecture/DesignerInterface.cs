using System.Collections.Generic;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// The container that embeds a WelmeRenNetControlDevice, as the device drives it. The container
    /// program implements it.
    /// </summary>
    public interface DesignerInterface
    {
        event AppliUpdate AppliEventInDesigner;

        InstanceInfos CreateNewBean(string type, string name);
        void CreateLink(string source, string srcEvent, string destination, string dstMethod, string[] callbacks);
        void RemoveBean(string name);
        void RemoveLink(string name);

        string[] ListInstances();
        /// <summary>[i,0] the instance name, [i,1] its type.</summary>
        string[,] ListInstancesAndTypes();
        string[] ListLinks();
        string[] ListLinksFrom(string source);
        string[] ListLinksTo(string destination);
        LinkedList<string> ListLinkedBeansFrom(string source);
        LinkedList<string> ListLinkedBeansTo(string destination);

        string[] ListBeanTypes();
        string[] ListTypeMethods(string type);
        string[] ListTypeEvents(string type);
        string[] GetTypeProperties(string type);

        string GetTypeOfBean(string name);
        string GetPropertyValue(string name, string property);
        string GetBeanPropertyValues(string name);
        /// <summary>Returns "SUCCESS", or "Error" when the value cannot be set.</summary>
        string SetBeanPropertyValue(string name, string property, string value);

        void LoadType(string fileName);
        void UnloadType(string type);
        string GetLoadedTypes();
    }
}
