/*
 * Pairs a bean object with its name and with the BeanInfos of its runtime type, which is built
 * once in the constructor.
 */
namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// A bean instance of a container, with its name.
    /// </summary>
    public class InstanceInfos
    {
        private object instance;
        private string name;
        private BeanInfos beanInfos;

        public InstanceInfos(object instance, string name)
        {
            this.instance = instance;
            this.name = name;
            // The runtime type is used, so an instance of a subclass is described by its own type.
            // A null instance throws a NullReferenceException here.
            this.beanInfos = new BeanInfos(instance.GetType());
        }

        public object Instance
        {
            get
            {
                return this.instance;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public BeanInfos BeanInfos
        {
            get
            {
                return this.beanInfos;
            }
        }
    }
}
