/*
 * Builds an instance's property list from its bean type's descriptors. For a windows control, the
 * Location descriptor is swapped for a per-instance wrapper that keeps its own value, so setting
 * Location through this list leaves the control where it is. Every other descriptor passes through
 * unchanged.
 */
using System;
using System.ComponentModel;
using WelmeRen.ApplicationArchitecture;

/// <summary>
/// Type descriptor that gives windows controls their own Location property value.
/// </summary>
internal class LocationAwareTypeDescriptor : WelmeRen.ApplicationArchitecture.CustomTypeDescriptor
{
	private InstanceInfos infos;

	//cache
	private bool isWindowsControl = false;

	public LocationAwareTypeDescriptor(InstanceInfos infos)
		: base(infos.BeanInfos.BeanType, infos.Instance, infos.Name)
	{
		this.infos = infos;
		// This is read once here, so a later change to BeanInfos is not picked up.
		this.isWindowsControl = infos.BeanInfos.IsWindowsControl;
	}

	#region ICustomTypeDescriptor Members

	public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
	{
		PropertyDescriptorCollection col = TypeDescriptor.GetProperties(infos.BeanInfos.BeanType, attributes);
		return Patch(col);
	}

	public override System.ComponentModel.PropertyDescriptorCollection GetProperties()
	{
		PropertyDescriptorCollection col = TypeDescriptor.GetProperties(infos.BeanInfos.BeanType);
		return Patch(col);
	}

	private PropertyDescriptorCollection Patch(PropertyDescriptorCollection col)
	{
		if(isWindowsControl)
		{
			//Special treatement for Location property
			PropertyDescriptor[] proDecsOut = new PropertyDescriptor[col.Count];
			for(int i=0; i<col.Count; i++)
			{
				PropertyDescriptor inProp = col[i];
				// The match is exact and case-sensitive, and the output keeps the input's order
				// and count.
				if(inProp.Name == "Location") //bad if property name changes...
				{
					proDecsOut[i] = InstanceValueDescriptor.GetInstance(infos.Instance, inProp);
				}
				else
				{
					proDecsOut[i] = col[i];
				}
			}
			return new PropertyDescriptorCollection(proDecsOut);
		}

		return col;
	}

	#endregion
}
