using System;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// A change in a container's structure: a bean or a link made or removed, a type loaded or
    /// unloaded, or a message.
    /// </summary>
    public class AppliUpdateEventArgs : EventArgs
    {
        private AppliChange change;
        private InstanceInfos instance;
        private LinkInfos link;
        private string message;

        public AppliUpdateEventArgs(AppliChange change, InstanceInfos instance, LinkInfos link, string message)
        {
            this.change = change;
            this.instance = instance;
            this.link = link;
            this.message = message;
        }

        public AppliChange Change
        {
            get
            {
                return this.change;
            }
        }

        public InstanceInfos Instance
        {
            get
            {
                return this.instance;
            }
        }

        public LinkInfos Link
        {
            get
            {
                return this.link;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
        }
    }

    public class InstUpdateEventArgs : EventArgs
    {
    }
}
