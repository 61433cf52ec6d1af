// Stand-in for the OpenSource.UPnP state variable: a change reaches its subscribers at once.
using System;

namespace OpenSource.UPnP
{
    public class UPnPStateVariable
    {
        public delegate void ModifiedHandler(UPnPStateVariable sender, object newValue);

        public event ModifiedHandler OnModified;

        public readonly string Name;
        public bool SendEvent;
        private readonly Type type;
        internal object Value;

        public UPnPStateVariable(string name, Type type, bool sendEvent)
        {
            Name = name;
            this.type = type;
            SendEvent = sendEvent;
        }

        public Type GetNetType()
        {
            return type;
        }

        /// <summary>Only a device description lists associations, and this stand-in writes none.</summary>
        public void AddAssociation(string actionName, string argumentName)
        {
        }

        internal void SetValue(object value)
        {
            Value = value;
            if (OnModified != null)
                OnModified(this, value);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
