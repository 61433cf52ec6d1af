// Stand-in for the container program that embeds WelmeRenNetControlDevice and hands it its
// DesignerInterface: a plain in-memory container of beans and links, used by the tests and the
// example. It records links but does not wire their events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using WelmeRen.ApplicationArchitecture;
using WelmeRen.Beans;
using WelmeRen.UPnPDesignComponent;

namespace WelmeRen.Stubs
{
    public class InMemoryContainer : DesignerInterface
    {
        public event AppliUpdate AppliEventInDesigner;

        private readonly List<InstanceInfos> beans = new List<InstanceInfos>();
        private readonly List<LinkInfos> links = new List<LinkInfos>();
        private readonly List<Type> loadedTypes = new List<Type>();
        private int beanCount;

        private class TypeLoader : WelmeRen.ClassLoader.ClassLoader
        {
            public TypeLoader() : base(null, "dll") { }
            public List<Type> Load(string fileName) { return LoadFile(fileName); }
        }

        private void Raise(AppliChange change, InstanceInfos bean, LinkInfos link, string message)
        {
            if (AppliEventInDesigner != null)
                AppliEventInDesigner(this, new AppliUpdateEventArgs(change, bean, link, message));
        }

        private Type FindType(string type)
        {
            return loadedTypes.Find(t => t.FullName == type)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).FirstOrDefault(t => t != null);
        }

        private InstanceInfos Bean(string name)
        {
            return beans.Find(b => b.Name == name);
        }

        public InstanceInfos CreateNewBean(string type, string name)
        {
            Type t = FindType(type);
            if (t == null)
                return null;
            if (string.IsNullOrEmpty(name) || name[0] == '@' || Bean(name) != null)
            {
                do { name = t.Name + (++beanCount); } while (Bean(name) != null);
            }
            InstanceInfos bean = new InstanceInfos(Activator.CreateInstance(t), name);
            beans.Add(bean);
            Raise(AppliChange.NEW_BEAN, bean, null, null);
            return bean;
        }

        public void RemoveBean(string name)
        {
            InstanceInfos bean = Bean(name);
            if (bean == null)
                return;
            foreach (string link in ListLinksFrom(name).Union(ListLinksTo(name)).ToArray())
                RemoveLink(link);
            beans.Remove(bean);
            Raise(AppliChange.DEL_BEAN, bean, null, null);
        }

        public void CreateLink(string source, string srcEvent, string destination, string dstMethod, string[] callbacks)
        {
            LinkInfos link = new LinkInfos(source, srcEvent, destination, dstMethod, callbacks);
            links.Add(link);
            Raise(AppliChange.NEW_LINK, null, link, null);
        }

        public void RemoveLink(string name)
        {
            LinkInfos link = links.Find(l => l.Name == name);
            if (link == null)
                return;
            links.Remove(link);
            Raise(AppliChange.DEL_LINK, null, link, null);
        }

        public string[] ListInstances()
        {
            return beans.Select(b => b.Name).ToArray();
        }

        public string[,] ListInstancesAndTypes()
        {
            string[,] result = new string[beans.Count, 2];
            for (int i = 0; i < beans.Count; i++)
            {
                result[i, 0] = beans[i].Name;
                result[i, 1] = beans[i].BeanInfos.BeanType.FullName;
            }
            return result;
        }

        public string[] ListLinks()
        {
            return links.Select(l => l.Name).ToArray();
        }

        public string[] ListLinksFrom(string source)
        {
            return ListLinks().Where(l => WelmeRenNetService.SplitLink(l).Source == source).ToArray();
        }

        public string[] ListLinksTo(string destination)
        {
            return ListLinks().Where(l => WelmeRenNetService.SplitLink(l).Dest == destination).ToArray();
        }

        public LinkedList<string> ListLinkedBeansFrom(string source)
        {
            return new LinkedList<string>(ListLinksFrom(source).Select(l => WelmeRenNetService.SplitLink(l).Dest));
        }

        public LinkedList<string> ListLinkedBeansTo(string destination)
        {
            return new LinkedList<string>(ListLinksTo(destination).Select(l => WelmeRenNetService.SplitLink(l).Source));
        }

        public string[] ListBeanTypes()
        {
            return loadedTypes.Where(t => t.IsDefined(typeof(BeanAttribute), false)).Select(t => t.FullName).ToArray();
        }

        private static string TypeNames(ParameterInfo[] parameters)
        {
            return string.Join(",", parameters.Select(p => p.ParameterType.Name));
        }

        public string[] ListTypeMethods(string type)
        {
            return FindType(type).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => m.Name + "(" + TypeNames(m.GetParameters()) + "):" + m.ReturnType.Name).ToArray();
        }

        public string[] ListTypeEvents(string type)
        {
            return FindType(type).GetEvents()
                .Select(e => e.Name + "(" + TypeNames(e.EventHandlerType.GetMethod("Invoke").GetParameters()) + ")").ToArray();
        }

        public string[] GetTypeProperties(string type)
        {
            return FindType(type).GetProperties().Select(p => p.Name + ":" + p.PropertyType.Name).ToArray();
        }

        public string GetTypeOfBean(string name)
        {
            return Bean(name).BeanInfos.BeanType.FullName;
        }

        public string GetPropertyValue(string name, string property)
        {
            object bean = Bean(name).Instance;
            PropertyDescriptor p = TypeDescriptor.GetProperties(bean)[property];
            return p.Converter.ConvertToString(p.GetValue(bean));
        }

        public string GetBeanPropertyValues(string name)
        {
            object bean = Bean(name).Instance;
            return string.Join(Environment.NewLine, TypeDescriptor.GetProperties(bean).Cast<PropertyDescriptor>()
                .Select(p => p.Name + ":" + p.Converter.ConvertToString(p.GetValue(bean))));
        }

        public string SetBeanPropertyValue(string name, string property, string value)
        {
            try
            {
                object bean = Bean(name).Instance;
                PropertyDescriptor p = TypeDescriptor.GetProperties(bean)[property];
                p.SetValue(bean, p.Converter.ConvertFromString(value));
                return "SUCCESS";
            }
            catch (Exception)
            {
                return "Error";
            }
        }

        public void LoadType(string fileName)
        {
            loadedTypes.AddRange(new TypeLoader().Load(fileName).Except(loadedTypes));
            Raise(AppliChange.TYPE_LOAD, null, null, fileName);
        }

        public void UnloadType(string type)
        {
            loadedTypes.RemoveAll(t => t.FullName == type);
            Raise(AppliChange.TYPE_UNLOAD, null, null, type);
        }

        public string GetLoadedTypes()
        {
            return string.Join(Environment.NewLine, loadedTypes.Select(t => t.FullName));
        }
    }
}
