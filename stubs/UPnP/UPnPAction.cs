// Stand-in for the OpenSource.UPnP action, argument and invoke exception.
using System;
using System.Collections.Generic;

namespace OpenSource.UPnP
{
    public class UPnPAction
    {
        public delegate void SpecialInvokeCase(UPnPAction action, UPnPArgument[] inArgs, out object returnValue, out UPnPArgument[] outArgs);

        public event SpecialInvokeCase SpecialCase;

        public string Name;
        public readonly List<UPnPArgument> Arguments = new List<UPnPArgument>();

        public UPnPAction(UPnPService parent)
        {
        }

        /// <summary>Runs the SpecialCase handler when one is attached; false when there is none.</summary>
        internal bool InvokeSpecialCase(UPnPArgument[] args, out object returnValue)
        {
            UPnPArgument[] outArgs;
            returnValue = null;
            if (SpecialCase == null)
                return false;
            SpecialCase(this, args, out returnValue, out outArgs);
            return true;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class UPnPArgument
    {
        public string Name;
        public object DataValue;
        public string Direction = "in";
        public bool IsReturnValue;
        public UPnPStateVariable RelatedStateVar;
        public UPnPAction ParentAction;

        public UPnPArgument(string name, object value)
        {
            Name = name;
            DataValue = value;
        }

        /// <summary>The full .NET type name of the value, e.g. "System.String"; null for no value.</summary>
        public string DataType
        {
            get { return DataValue == null ? null : DataValue.GetType().FullName; }
        }
    }

    public class UPnPInvokeException : Exception
    {
        public UPnPInvokeException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
