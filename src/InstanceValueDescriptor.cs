/*
 * Wraps a property descriptor so that reads and writes go to a value held inside the wrapper
 * instead of the component. GetInstance makes one wrapper per bean and property name, seeds it
 * with the bean's current value, and returns that same wrapper on later calls. Type, read-only,
 * reset and serialize queries go to the wrapped descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Property descriptor holding its own value, cached per bean and property name.
/// </summary>
internal class InstanceValueDescriptor : PropertyDescriptor
{
	private PropertyDescriptor originalProperty;
	private object value;

	private InstanceValueDescriptor(PropertyDescriptor property, object value)
		: base(property)
	{
		this.originalProperty = property;
		this.value = value;
	}

	/// <summary>
	/// Beans are matched by their own Equals and GetHashCode, and this class adds entries but never
	/// removes them.
	/// </summary>
	private static Dictionary<object, Dictionary<string, InstanceValueDescriptor>> cache = new Dictionary<object,Dictionary<string,InstanceValueDescriptor>>();

	public static InstanceValueDescriptor GetInstance(object bean, PropertyDescriptor pd)
	{
		Dictionary<string, InstanceValueDescriptor> map;
		cache.TryGetValue(bean, out map);
		if(map == null)
		{
			map = new Dictionary<string,InstanceValueDescriptor>();
			cache.Add(bean, map);
		}

		InstanceValueDescriptor m;
		map.TryGetValue(pd.Name, out m);
		if(m == null)
		{
			// The bean is read only on the first request, so later changes on the bean are not
			// seen here.
			m = new InstanceValueDescriptor(pd, pd.GetValue(bean));
			map.Add(pd.Name, m);
		}
		return m;
	}

	public override Type ComponentType
	{
		get 
		{
			return originalProperty.ComponentType;
		}
	}

	public override bool IsReadOnly
	{
		get
		{
			return originalProperty.IsReadOnly;
		}
	}

	public override Type PropertyType
	{
		get
		{
			return originalProperty.PropertyType;
		}
	}

	public override object GetValue(object component)
	{
		return value;
	}

	public override void SetValue(object component, object val)
	{
		this.value = val;
	}

	public override bool CanResetValue(object component)
	{
		return originalProperty.CanResetValue(component);
	}

	public override void ResetValue(object component)
	{
		originalProperty.ResetValue(component);
	}

	public override bool ShouldSerializeValue(object component)
	{
		return originalProperty.ShouldSerializeValue(component);
	}
}
