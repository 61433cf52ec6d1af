using System;
using System.Reflection;
using System.Linq;
using System.Reflection.Emit;

namespace WelmeRen.ApplicationArchitecture
{
	/// <summary>
	/// ADAP_standard_to_generic provides a way to link standard events and methods to generic stubs.
	/// </summary>
	/// <example> Using ADAP_standard_to_generic:
	///		adap_standard_to_generic adap = new adap_standard_to_generic( typeOfSender , EventName );
	///		eventSender.Output += new adap_standard_to_generic.generic( adap.handler );
	///		
	///		GenericWidget gw = new GenericWidget ( arg1 , arg2 );
	///		gw.setFunction( "handler" , adap.handler );
	/// </example>
	public class adap_standard_to_generic
	{
		/// <summary>
		/// Stores the type of the generic delegate's return type.
		/// </summary>
		private Type returnType;

		/// <summary>
		/// Stores the array of types of the generic delegate's parameter(s).
		/// </summary>
		private Type[] parameterTypes;

		/// <summary>
		/// A delegate to which any standard delegate can be added. This method will be the method linked with from the Generic dispatcher class.
		/// </summary>
		private Zenlebex_Adapter.Generic intermediateDelegate;

		/// <summary>
		/// Stores the generic type to allow the adapter to be converted into a usable (standard) delegate type.
		/// </summary>
		private Type myGenericType;

        /// <summary>
        /// Constructor for the standard to generic adapter class. This constructor will analyze the type (<paramref name="source"/>) you require an adapter for, then store the information to allow the adapter to adapt to any format.
        /// </summary>
        /// <param name="source">Type of the object that will send the event.</param>
        /// <param name="eventName">Name of the event that will be generated.</param>
		/// <example> Initializing the standard to generic adapter:
        /// <code>
        /// adap_standard_to_generic adap = new adap_standard_to_generic( typeof( SelectionChanged ) , "Changed" );
        /// </code>
        /// </example>
		public adap_standard_to_generic( Type source , String eventName )
        {
			// GetEvent returns null for an unknown event name, so a wrong eventName throws
			// NullReferenceException here, at construction time.
			Type sourceDelegate = source.GetEvent(eventName).EventHandlerType;
			returnType = Zenlebex_Adapter.GetDelegateReturnType(sourceDelegate);
			parameterTypes = Zenlebex_Adapter.GetDelegateParameterTypes(sourceDelegate);
		}

		/// <summary>
		/// Generic handler event to attach a standard delegate to.
		/// </summary>
		public event Zenlebex_Adapter.Generic Output { add { intermediateDelegate += value; } remove { intermediateDelegate -= value; } }

        /// <summary>
        /// The generic handler. This method must be called by your generic code, or triggered through generic-to-standard linking.
        /// </summary>
        /// <param name="o">Array of arguments for the standard adaptee. If an argument cannot be directly translated (converted) to its target format, this parameter will be left at its default state (null).</param>
        /// <returns>Returns the return value of the adaptee. If the returned value is null, a new object is returned instead.</returns>
        public object handler(params object[] o)
        {
            // At least one handler must be attached to Output first. With none the delegate is
            // null and this call throws NullReferenceException. With several handlers, only the
            // last one's return value comes back.
            object local_ret = intermediateDelegate(o);
			// Callers never receive null from this method: a null result is swapped for a fresh
			// empty object.
			if (local_ret == null) return new Object();
			return local_ret;
        }

		/// <summary>
		/// Gets a usable version of the generic adapter. 
		/// </summary>
		/// <returns>Returns an object pointing to an adapter class that will recognize the event you hook it to.</returns>
		/// <example>
		/// <code>
		/// adap_standard_to_generic adap = new adap_standard_to_generic(typeof(SelectionChanged) , "Changed");
		///  
		/// // get adapter object
        /// object adapter = adap.getAdapter();
        /// 
        /// // hook that object up to the event
        /// delegateEventSource.subscribeEvent( adapter ); // this hooks it to the proper event slot
		/// 
        /// // add my generic delegate to the input of the adapter (the input is a generic)
        /// adap.Output += deligate_myGenericHandler; 
		/// </code>
		/// </example>
        public object getAdapter()
        {
			// Each call builds a new delegate type and overwrites myGenericType. That type must
			// expose a public field named adapt, set below, and a method named Input, used by
			// getMethodPointer.
			Type newDelegateType = Zenlebex_Adapter.createDelegateAdapter(this.GetType() , "handler" , this.parameterTypes , this.returnType );
			this.myGenericType = newDelegateType;

			// The generated type needs a public parameterless constructor for CreateInstance to
			// succeed.
			object retObject = Activator.CreateInstance( myGenericType );
			myGenericType.GetField("adapt").SetValue(retObject, this);
			return retObject;
		}

		/// <summary>
		/// Debugging function that gets a function pointer to the input for generic->standard linking.
		/// </summary>
		/// <param name="o">Unused.</param>
		/// <returns>Returns a pointer to the generic handler.</returns>
		/// <see cref="You should not need to call this function."/>
		public IntPtr getMethodPointer(object o)
		{
			// This only works after getAdapter has set myGenericType. Before that it throws
			// NullReferenceException.
			return this.myGenericType.GetMethod("Input").MethodHandle.GetFunctionPointer();
		}
	} // end of ADAP_standard_to_generic


	/// <summary>
	/// ADAP_generic_to_standard provides a way to link generic method delegates to standard method
	/// delegates.
	/// </summary>
	/// <example>Using ADAP_generic_to_standard:
	///		GenericListBoxWidget listbox = new GenericListBoxWidget ( arg1 , arg2 );
	///		listbox.setFunction( "getSelectedItem" , new adap_generic_to_standard( thisList , "getSelectedIndex" ).input );
	/// </example>
	public class adap_generic_to_standard
	{
		public object output;
		public string method;
		private object o_null = new object();

        public adap_generic_to_standard(object o, string m)
        {
            this.output = o; this.method = m;
        }
		
		 public object input(params object[] o)
		{
			// GetMethod throws AmbiguousMatchException when the method name is overloaded. It
			// returns null when no public method has that name.
			MethodInfo mi = this.output.GetType().GetMethod(method);

			if(mi != null)
			{
				int l = mi.GetParameters().Length;
				Util.Logger.Debug("\nGeneric adapter for {0}.{1}({2}) (from {3} param(s))",this.output.GetType().Name, mi.Name, l, o.Length );

				for(int i=0;i<o.Length;i++)
				{
					if(o[i] != null)
						Util.Logger.Debug("\targ[{0}] (type {1})",i,o[i].GetType());
					else
						Util.Logger.Debug("\targ[{0}] is null",i);
				}

				object[] local_o = new object[l];
				ParameterInfo[] pi = mi.GetParameters();
				int n=0;
				if(l > 0)
				{
					// The loop stops at the shorter of the two lengths, so extra arguments beyond
					// the parameter count are dropped silently.
					for(n=0;n<l && n<o.Length;n++)
					{
						object arg = o[n];
						ParameterInfo mi_the_pi = pi[n];
						if(arg == null)
						{
							local_o[n] = null;
						}
						else if ( mi_the_pi.ParameterType.IsInstanceOfType( arg ) )
						{
							local_o[n] = arg;
						}
						else {
							String errormsg = String.Format("GENERIC LINK ERROR param {0} with IN type={1} and OUT type={2}", arg, arg.GetType().Name,mi_the_pi.ParameterType.Name);
							// This dialog blocks the calling thread until it is dismissed, and it
							// appears once for every mismatched argument.
							System.Windows.Forms.MessageBox.Show( errormsg );
							local_o[n]=null;
						}
					}
				}
				// Parameters with no matching argument get null, which Invoke turns into zero for
				// value types. For example, a 3-parameter method called with one argument receives
				// {arg0, null, null}.
				for(;n<l;n++) { local_o[n] = null; }
				if(output != null)
				{
					if(mi != null)
					{
						// A void method yields null here, and exceptions thrown by the target
						// arrive wrapped in TargetInvocationException.
						return mi.Invoke(output, local_o);
					}
				}
			}
			// This same non-null object is returned whenever the named method cannot be found.
			return o_null;
		}
	} // end of ADAP_generic_to_standard


	/// <summary>
	/// Builds, at run time, the adapter types that let any standard delegate call a generic handler.
	/// </summary>
	public class Zenlebex_Adapter
	{
		/// <summary>
		/// A delegate that takes any arguments and returns any value.
		/// </summary>
		public delegate object Generic(params object[] args);

		private static ModuleBuilder module;
		private static int adapterCount;

		public static Type GetDelegateReturnType(Type delegateType)
		{
			return delegateType.GetMethod("Invoke").ReturnType;
		}

		public static Type[] GetDelegateParameterTypes(Type delegateType)
		{
			return delegateType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
		}

		/// <summary>
		/// Emits a new type with a public parameterless constructor, a public field <c>adapt</c> of
		/// <paramref name="adapterType"/> and a public method <c>Input</c> of the given signature. Input
		/// boxes its arguments into an object[], calls <c>adapt.methodName(object[])</c> and returns
		/// the result as <paramref name="returnType"/> (its default when it is not of that type, dropped for void).
		/// </summary>
		public static Type createDelegateAdapter(Type adapterType, string methodName, Type[] parameterTypes, Type returnType)
		{
			if (module == null)
			{
				AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Zenlebex_Adapters"), AssemblyBuilderAccess.Run);
				module = assembly.DefineDynamicModule("Zenlebex_Adapters");
			}
			TypeBuilder type = module.DefineType("Zenlebex_Adapter_" + (++adapterCount), TypeAttributes.Public | TypeAttributes.Class);
			FieldBuilder adapt = type.DefineField("adapt", adapterType, FieldAttributes.Public);
			type.DefineDefaultConstructor(MethodAttributes.Public);

			ILGenerator il = type.DefineMethod("Input", MethodAttributes.Public, returnType, parameterTypes).GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, adapt);
			il.Emit(OpCodes.Ldc_I4, parameterTypes.Length);
			il.Emit(OpCodes.Newarr, typeof(object));
			for (int i = 0; i < parameterTypes.Length; i++)
			{
				il.Emit(OpCodes.Dup);
				il.Emit(OpCodes.Ldc_I4, i);
				il.Emit(OpCodes.Ldarg, (short)(i + 1));
				if (parameterTypes[i].IsValueType)
					il.Emit(OpCodes.Box, parameterTypes[i]);
				il.Emit(OpCodes.Stelem_Ref);
			}
			il.Emit(OpCodes.Callvirt, adapterType.GetMethod(methodName, new Type[] { typeof(object[]) }));
			if (returnType == typeof(void))
				il.Emit(OpCodes.Pop);
			else
				il.Emit(OpCodes.Call, typeof(Zenlebex_Adapter).GetMethod("ResultOf").MakeGenericMethod(returnType));
			il.Emit(OpCodes.Ret);
			return type.CreateType();
		}

		/// <summary>
		/// The generic handler's result when it is of the return type, that type's default otherwise.
		/// </summary>
		public static T ResultOf<T>(object result)
		{
			return result is T ? (T)result : default(T);
		}
	}
}
