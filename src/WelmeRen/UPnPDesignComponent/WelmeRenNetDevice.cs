using System;
using System.Diagnostics;

namespace WelmeRen.UPnPDesignComponent {
/// <summary>
/// What the devices of this container share.
/// </summary>
public class WelmeRenNetDevice {
	/// <summary>
	/// Tells this container apart from another on the network: the machine and the process.
	/// </summary>
	public static readonly string ID = Environment.MachineName + "_" + Process.GetCurrentProcess().Id;
}
}
