/*
 * Tests the tree of nodes built from a running UPnP device and the proxy class generated from that
 * tree. A root device exposes one service backed by a Lamp object, whose SetText and Describe
 * become actions, with an evented Status and a non-evented Level variable. The generator turns the
 * checked device nodes of a TreeView into a CodeDom unit, which Compile builds in memory and
 * loads. The tests then drive the proxy by reflection: they call actions and receive action
 * results and evented variable changes as events. Each test gets its own device, started in the
 * constructor and stopped in Dispose.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using OpenSource.UPnP;
using WelmeRen.Beans;
using WelmeRen.UPnP2Bean;
using Xunit;

namespace WelmeRen.Tests
{
    /// <summary>
    /// The service object whose methods the service exposes; Calls records each SetText call as the
    /// text followed by the count, so "hi" and 2 give "hi2".
    /// </summary>
    public class Lamp
    {
        public readonly List<string> Calls = new List<string>();
        public void SetText(string text, int times) { Calls.Add(text + times); }
        public string Describe(string prefix) { return prefix + " lamp"; }
    }

    public class UPnP2BeanTests : IDisposable
    {
        readonly Lamp lamp = new Lamp();
        readonly UPnPDevice device = UPnPDevice.CreateRootDevice(1800, 1.0, "/");
        readonly UPnPService service;
        readonly List<string> received = new List<string>();

        public UPnP2BeanTests()
        {
            device.FriendlyName = "Lamp";
            device.DeviceURN = "urn:schemas-upnp-org:device:Lamp:1";
            service = new UPnPService(1.0, "LampControl", "LampControl", true, lamp);
            service.AddMethod("SetText");
            service.AddMethod("Describe");
            service.AddStateVariable(new UPnPStateVariable("Status", typeof(string), true));
            service.AddStateVariable(new UPnPStateVariable("Level", typeof(int), false));
            device.AddService(service);
            device.StartDevice();
        }

        public void Dispose()
        {
            device.StopDevice();
        }

        /// <summary>
        /// Handler bound by name to the string events of the generated proxy.
        /// </summary>
        void Got(string value)
        {
            received.Add(value);
        }

        /// <summary>
        /// Reads the text of a named control on a properties pane.
        /// </summary>
        static string Text(Control pane, string box)
        {
            return pane.Controls[box].Text;
        }

        [Fact]
        public void DeviceNodeShowsServicesEventedVariablesAndActions()
        {
            DeviceNode node = new DeviceNode(device);
            // The device node shows the friendly name, is tagged with the device, holds its
            // location URL and starts unchecked.
            Assert.Equal(new object[] { "Lamp", device, device.LocationURL, false }, new object[] { node.Text, node.Tag, node.URI, node.Checked });
            ServiceNode serviceNode = (ServiceNode)node.Nodes.Cast<TreeNode>().Single();
            Assert.Same(service, serviceNode.GetUPnPObject());
            UPnPNode[] children = serviceNode.Nodes.Cast<UPnPNode>().ToArray();
            // Level is missing because it is not evented, and the evented variable comes before
            // the actions.
            Assert.Equal(new[] { "Status", "SetText", "Describe" }, children.Select(c => c.Name));
            Assert.Equal(new[] { typeof(StateVariableNode), typeof(ActionNode), typeof(ActionNode) }, children.Select(c => c.GetType()));
            // Only the first two tags are compared: the Status state variable and the SetText
            // action.
            Assert.Equal(new object[] { service.GetStateVariableObject("Status"), service.GetAction("SetText") }, children.Take(2).Select(c => c.Tag));
            // The service node and all of its children start checked, unlike the device node.
            Assert.True(serviceNode.Checked && children.All(c => c.Checked));
            Assert.Equal(new[] { (int)IMGs.DEVICE, (int)IMGs.SERVICE, (int)IMGs.STATE, (int)IMGs.ACTION },
                new TreeNode[] { node, serviceNode, children[0], children[1] }.Select(n => n.ImageIndex));

            Control devicePane = node.GetPropertiesPane();
            Assert.Equal(new[] { device.BaseURL.ToString(), "Lamp", device.DeviceURN, device.UniqueDeviceName },
                new[] { "baseURLTextBox", "friendlyNameTextBox", "deviceURNTextBox", "UDNTextBox" }.Select(b => Text(devicePane, b)));
            Control servicePane = serviceNode.GetPropertiesPane();
            // The service pane shows the service's URL part and its full service URN, version 1.
            Assert.Equal(new[] { "LampControl", "urn:schemas-upnp-org:service:LampControl:1" },
                new[] { Text(servicePane, "serviceURLTextBox"), Text(servicePane, "serviceURNTextBox") });
            Assert.Equal("True", Text(children[0].GetPropertiesPane(), "eventedTextBox"));
            Control actionPane = children[2].GetPropertiesPane();
            Assert.Equal("Describe", Text(actionPane, "actionNameTextBox"));
            // Each argument is listed in brackets as its direction, .NET type and name, and
            // Describe's string result appears as an out ReturnValue.
            Assert.Equal(new[] { "[<in> System.String prefix]", "[<out> System.String ReturnValue]" },
                ((ListBox)actionPane.Controls["argumentsLB"]).Items.Cast<string>());
        }

        /// <summary>
        /// Generates C# source from the unit and compiles it in memory against System.dll and the
        /// assemblies holding DeviceNode and UPnPDevice. Any error that is not a warning fails the
        /// test with its text. The named type is returned, or null if the assembly has no such
        /// type.
        /// </summary>
        static Type Compile(CodeCompileUnit unit, string typeName)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            StringWriter source = new StringWriter();
            provider.GenerateCodeFromCompileUnit(unit, source, new CodeGeneratorOptions());
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll",
                typeof(DeviceNode).Assembly.Location, typeof(UPnPDevice).Assembly.Location });
            parameters.GenerateInMemory = true;
            CompilerResults results = provider.CompileAssemblyFromSource(parameters, source.ToString());
            Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
            return results.CompiledAssembly.GetType(typeName);
        }

        [Fact]
        public void GeneratedProxyConnectsCallsActionsAndRaisesEvents()
        {
            TreeView tree = new TreeView();
            DeviceNode node = new DeviceNode(device);
            node.InCodeName = "LampProxy";
            // InCodeName sets the class name, and the node must be checked for the generator to
            // emit that class.
            node.Checked = true;
            tree.Nodes.Add(node);
            Type type = Compile(new UPnPProxyCodeGenerator("Proxies").GenerateCode(tree), "Proxies.LampProxy");

            object proxy = Activator.CreateInstance(type);
            // The new proxy is connected at once to the running device, and its Uri is that
            // device's location URL.
            Assert.True(((IProxyBean)proxy).IsConnected);
            Assert.Equal(device.LocationURL, type.GetProperty("Uri").GetValue(proxy));

            type.GetMethod("SetText").Invoke(proxy, new object[] { "hi", 2 });
            Assert.Equal(new[] { "hi2" }, lamp.Calls);

            foreach (string ev in new[] { "Describe_Return", "Status_Event" })
                type.GetEvent(ev).AddEventHandler(proxy, Delegate.CreateDelegate(type.GetEvent(ev).EventHandlerType, this, "Got"));
            type.GetMethod("Describe").Invoke(proxy, new object[] { "red" });
            service.SetStateVariable("Status", "on");
            // Describe's result comes back through Describe_Return and the Status change through
            // Status_Event, in that order.
            Assert.Equal(new[] { "red lamp", "on" }, received);

            // A proxy made while the device is stopped can act from its _DeviceOK handler.
            device.StopDevice();
            // This proxy is made while the device is stopped, and its _DeviceOK handler calls
            // SetText.
            object late = Activator.CreateInstance(type);
            type.GetEvent("_DeviceOK").AddEventHandler(late, (VoidDelegateHandler)(() => type.GetMethod("SetText").Invoke(late, new object[] { "late", 1 })));
            device.StartDevice();
            // Setting Uri to the restarted device's location connects the proxy, and the assertion
            // right after expects the late call to have been made already.
            type.GetProperty("Uri").SetValue(late, device.LocationURL);
            Assert.Equal(new[] { "hi2", "late1" }, lamp.Calls);
        }

        [Fact]
        public void UncheckedDeviceGivesNoClass()
        {
            TreeView tree = new TreeView();
            tree.Nodes.Add(new DeviceNode(device));
            // With no checked device node, the namespace holds no types.
            Assert.Empty(new UPnPProxyCodeGenerator("Proxies", "Proxy", false, false).GenerateCode(tree).Namespaces[0].Types);
        }

        public class Pinger
        {
            public int Number;
            public void Ping() { }
            /// <summary>
            /// Returns Number, which is set below to the first character of the service id, so 'A'
            /// gives 65 and 'B' gives 66.
            /// </summary>
            public int Count() { return Number; }
        }

        [Fact]
        public void ActionsAndEventedVariablesOfTheSameNameInTwoServicesGetDistinctMembers()
        {
            UPnPDevice twin = UPnPDevice.CreateRootDevice(1800, 1.0, "/");
            foreach (string id in new[] { "A", "B" })
            {
                // Both services share action and variable names, which the generated class must
                // keep apart.
                UPnPService s = new UPnPService(1.0, id, id, true, new Pinger { Number = id[0] });
                s.AddMethod("Ping");
                s.AddMethod("Count");
                s.AddStateVariable(new UPnPStateVariable("Level", typeof(int), true));
                twin.AddService(s);
            }
            twin.StartDevice();
            try
            {
                TreeView tree = new TreeView();
                DeviceNode node = new DeviceNode(twin);
                node.Checked = true;
                tree.Nodes.Add(node);
                Type type = Compile(new UPnPProxyCodeGenerator("Proxies", "Twin", false, false).GenerateCode(tree), "Proxies.Twin");
                Assert.NotNull(type.GetMethod("Ping"));
                // The first service keeps the plain names, and the second one's members get the
                // _B_ prefix.
                Assert.NotNull(type.GetMethod("_B_Ping"));

                object proxy = Activator.CreateInstance(type);
                List<string> counts = new List<string>();
                foreach (string name in new[] { "Count", "_B_Count", "Level", "_B_Level" })
                {
                    // Each handler records the member name with the value; the foreach variable is
                    // captured per iteration.
                    Action<int> got = value => counts.Add(name + "=" + value);
                    EventInfo ev = type.GetEvent(name + (name.EndsWith("Count") ? "_Return" : "_Event"));
                    // The lambda's target and method are rebound to the event's delegate type,
                    // which differs from Action<int>.
                    ev.AddEventHandler(proxy, Delegate.CreateDelegate(ev.EventHandlerType, got.Target, got.Method));
                    if (name.EndsWith("Count"))
                        type.GetMethod(name).Invoke(proxy, null);
                }
                // Only service B's Level changes, so only _B_Level fires, after both Count
                // results.
                twin.Services[1].SetStateVariable("Level", 7);
                Assert.Equal(new[] { "Count=65", "_B_Count=66", "_B_Level=7" }, counts);
            }
            finally
            {
                // Dispose does not stop this device, so it is stopped here even when an assertion
                // fails.
                twin.StopDevice();
            }
        }
    }
}
