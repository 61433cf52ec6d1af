/*
 * These tests run a WelmeRenNetControlDevice over an InMemoryContainer and drive it through the
 * service that one shared WelmeRenNetController finds for it. Every controller handler appends a
 * line to the static reports list. Each test's constructor loads the probes, starts the device,
 * takes the device name from the single container+ report, picks the matching service and clears
 * the reports. Tests then check both return values and the reports. Dispose stops the device, so
 * each test starts from a new container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenSource.UPnP;
using WelmeRen.Stubs;
using WelmeRen.UPnPDesignComponent;
using WelmeRen.UPnPProbes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelmeRen.Tests
{
    /// <summary>A bean with a property, for the property calls.</summary>
    public class CounterBean
    {
        public int Count { get; set; }
    }

    public class ContainerTests : IDisposable
    {
        const string Void = "WelmeRen.UPnPProbes.VoidMethodProbe";
        const string Str = "WelmeRen.UPnPProbes.StringMethodProbe";

        // The controller keeps its services in static fields: every test shares this one.
        static readonly List<string> reports = new List<string>();
        /// <summary>
        /// Static initializers run in textual order, so reports exists before the controller's
        /// handlers can add to it.
        /// </summary>
        static readonly WelmeRenNetController controller = NewController();

        static WelmeRenNetController NewController()
        {
            WelmeRenNetController c = new WelmeRenNetController();
            c.SetErrorLogger(m => reports.Add("error " + m));
            c.SetOnAddedDeviceHandler((s, d) => reports.Add("device+ " + d.UniqueDeviceName));
            c.SetOnRemovedDeviceHandler((s, d) => reports.Add("device- " + d.UniqueDeviceName));
            c.SetOnAddedWelmeRenStructuralHandler((s, d) => reports.Add("container+ " + d.UniqueDeviceName));
            c.SetOnRemovedWelmeRenStructuralHandler((s, d) => reports.Add("container- " + d.UniqueDeviceName));
            c.SetNewBeanHandler((s, n, t) => reports.Add("NEW_BEAN " + n + " " + t));
            c.SetDelBeanHandler((s, n) => reports.Add("DEL_BEAN " + n));
            c.SetNewLinkHandler((s, n) => reports.Add("NEW_LINK " + n));
            c.SetDelLinkHandler((s, n) => reports.Add("DEL_LINK " + n));
            c.SetTypeLoadHandler((s, n) => reports.Add("TYPE_LOAD " + n));
            c.SetTypeUnloadHandler((s, n) => reports.Add("TYPE_UNLOAD " + n));
            return c;
        }

        readonly InMemoryContainer host = new InMemoryContainer();
        readonly WelmeRenNetControlDevice device;
        readonly WelmeRenNetService service;
        readonly string probes = typeof(VoidMethodProbe).Assembly.Location;

        public ContainerTests()
        {
            host.LoadType(probes);
            device = new WelmeRenNetControlDevice("test", host);
            reports.Clear();
            device.Start();
            // Reports was cleared just before Start, so the only line must be container+. The text
            // after that prefix is the device's unique name, and Single throws if anything else
            // was reported.
            string udn = reports.Single().Substring("container+ ".Length);
            service = controller.Services.Single(s => s.getParentDevice().UniqueDeviceName == udn);
            reports.Clear();
        }

        public void Dispose()
        {
            device.Stop();
        }

        [Fact]
        public void ControllerReportsTheContainerAddedAndRemoved()
        {
            string udn = service.getParentDevice().UniqueDeviceName;
            // A second controller, one that does not subscribe, shares the container's service.
            WelmeRenNetController quiet = new WelmeRenNetController(false);
            Assert.Contains(service, quiet.Services);
            device.Stop();
            // Stopping gives exactly one report, and the service leaves the controller's list.
            // Starting again adds it back.
            Assert.Equal(new[] { "container- " + udn }, reports);
            Assert.DoesNotContain(service, controller.Services);
            device.Start();
            Assert.Equal("container+ " + udn, reports.Last());
            // The first controller still follows the container's events.
            controller.Services.Single(s => s.getParentDevice().UniqueDeviceName == udn).CreateBean(Void, "v");
            Assert.Equal("NEW_BEAN v " + Void, reports.Last());
        }

        [Fact]
        public void DeviceWithTheContainerUrnButNoServiceIsAPlainDevice()
        {
            // A root device with the container URN but no matching service is logged as an error.
            // It is then reported as a plain device, both when it starts and when it stops.
            UPnPDevice bad = UPnPDevice.CreateRootDevice(1800, 1.0, "/");
            bad.DeviceURN = "urn:welmeren-fr:device:StructuralDevice:1";
            bad.StartDevice();
            bad.StopDevice();
            Assert.Equal(new[] {
                "error Bad WelmeRen Container (no matching service for device) !", "device+ " + bad.UniqueDeviceName,
                "error Bad WelmeRen Container (no matching service for device) !", "device- " + bad.UniqueDeviceName }, reports);
        }

        [Fact]
        public void CreateBeanReportsTheNewBean()
        {
            Assert.True(service.CreateBean(Void, "v"));
            Assert.Equal(new[] { "NEW_BEAN v " + Void }, reports);
            // An unknown type and a name already in use both return false.
            Assert.False(service.CreateBean("No.Such.Type", "x"));
            Assert.False(service.CreateBean(Void, "v"));
            string fresh = service.CreateBean(Str);
            Assert.StartsWith("StringMethodProbe", fresh);
            // The list expects a generated name, VoidMethodProbe1, in second place after the
            // refused duplicate. A call without a name likewise gets the type's short name plus a
            // number.
            Assert.Equal(new[] { "v", "VoidMethodProbe1", fresh }, service.GetBeanNames());
            BeanStruct[] beans = service.GetBeans();
            // The bean at index 1 is skipped, and the rest are flattened into name and type pairs.
            Assert.Equal(new[] { "v", Void, fresh, Str }, beans.Where((b, i) => i != 1).SelectMany(b => new[] { b.Name, b.Type }));
            Assert.Equal(Str, service.GetTypeOfBean(fresh));
        }

        [Fact]
        public void LinksSplitBackIntoTheirPartsAndGoWithTheirBeans()
        {
            service.CreateBean(Str, "src");
            service.CreateBean(Void, "dst");
            // The last argument holds callbacks separated by bars. An empty string leaves the
            // split link's Callbacks null.
            service.CreateLink("src", "Event", "dst", "set_Text", "set_Text|cb2");
            service.CreateLink("dst", "Event", "src", "ToString", "");
            string[] links = service.GetLinks();
            LinkDescriptor link = WelmeRenNetService.SplitLink(links[0]);
            Assert.Equal(new[] { "src", "Event", "dst", "set_Text" }, new[] { link.Source, link.Event, link.Dest, link.Method });
            Assert.Equal(new[] { "set_Text", "cb2" }, link.Callbacks);
            Assert.Null(WelmeRenNetService.SplitLink(links[1]).Callbacks);
            Assert.Equal(new[] { links[0] }, service.GetLinksFrom("src"));
            Assert.Equal(new[] { links[0] }, service.GetLinksTo("dst"));
            // Only links[0] leaves src, but links[1] runs from dst to src, so dst also comes back
            // as linked to src.
            Assert.Equal(new[] { "dst" }, service.GetBeansLinkedFrom("src"));
            Assert.Equal(new[] { "dst" }, service.GetBeansLinkedTo("src"));
            // Skip(2) drops the two NEW_BEAN reports, leaving the links in creation order.
            Assert.Equal(new[] { "NEW_LINK " + links[0], "NEW_LINK " + links[1] }, reports.Skip(2));

            reports.Clear();
            service.RemoveLink(links[1]);
            service.RemoveBean("dst");
            // Removing dst first removes its remaining link, links[0], so DEL_LINK comes before
            // DEL_BEAN.
            Assert.Equal(new[] { "DEL_LINK " + links[1], "DEL_LINK " + links[0], "DEL_BEAN dst" }, reports);
            Assert.Empty(service.GetLinks());
            Assert.Equal(new[] { "src" }, service.GetBeanNames());
        }

        [Fact]
        public void TypePortsParseWithAndWithoutParameters()
        {
            Assert.Contains(Void, service.GetBeanTypes());
            // Port types are short type names. VoidMethodProbe's single event has none, and
            // StringMethodProbe's event carries a String.
            PortSignature ev = service.GetTypeEvents(Void).Single();
            Assert.Equal("Event", ev.Name);
            Assert.Empty(ev.Types);
            Assert.Equal(new[] { "String" }, service.GetTypeEvents(Str).Single().Types);

            PortSignature[] methods = service.GetTypeMethods(Str);
            PortSignature modify = methods.Single(m => m.Name == "ModifyDeviceInterface");
            // ModifyDeviceInterface takes a UPnPService and a String and returns Void. ToString
            // takes nothing and returns String.
            Assert.Equal(new[] { "UPnPService", "String" }, modify.Types);
            Assert.Equal("Void", modify.ReturnType);
            PortSignature toString = methods.Single(m => m.Name == "ToString");
            Assert.Empty(toString.Types);
            Assert.Equal("String", toString.ReturnType);

            Assert.Empty(service.GetTypeProperties(Str));
            PortSignature count = service.GetTypeProperties(typeof(CounterBean).FullName).Single();
            // A property's type is given as ReturnType, and its Types list stays null.
            Assert.Equal(new object[] { "Count", "Int32", null }, new object[] { count.Name, count.ReturnType, count.Types });
        }

        [Fact]
        public void PropertyValuesAreSetAndRead()
        {
            service.CreateBean(typeof(CounterBean).FullName, "c");
            // The string "5" is converted to the int property. "five" and an unknown property both
            // give "Error" and leave the value at 5.
            Assert.Equal("SUCCESS", service.SetPropertyValue("c", "Count", "5"));
            Assert.Equal("5", service.GetPropertyValue("c", "Count"));
            Assert.Equal("Error", service.SetPropertyValue("c", "Count", "five"));
            Assert.Equal("Error", service.SetPropertyValue("c", "Missing", "5"));
            Assert.Equal("5", service.GetPropertyValue("c", "Count"));
        }

        [Fact]
        public void LoadTypeAndUnloadTypeReachTheController()
        {
            service.UnloadType(Void);
            Assert.DoesNotContain(Void, service.GetLoadedTypes());
            service.LoadType(probes);
            // UnloadType takes a type name and LoadType an assembly path, and each is reported
            // with the argument it was given.
            Assert.Equal(new[] { "TYPE_UNLOAD " + Void, "TYPE_LOAD " + probes }, reports);
            Assert.Contains(Void, service.GetLoadedTypes());
        }

        [Fact]
        public void AdaptationSchemaChangesTheContainerAndAdlListsIt()
        {
            service.CreateBean(Void, "old");
            service.CreateBean(Void, "kept");
            service.CreateLink("old", "Event", "kept", "ToString", "");
            string oldLink = service.GetLinks().Single();

            // In one schema, the old link is unlinked and old is deleted, then an instance new of
            // the string probe is created and linked to kept with callbacks a|b.
            Invoke("SetAdaptationSchema", new UPnPArgument("adaptDescr",
                "<adaptation_schema><unlink name='" + oldLink + "'/><delete name='old'/>" +
                "<instance type='" + Str + "' name='new'/>" +
                "<link><source>new</source><event>Event</event><destination>kept</destination><method>ToString</method>" +
                "<callbacks>a|b</callbacks></link></adaptation_schema>"));

            Assert.Equal(new[] { "kept", "new" }, service.GetBeanNames());
            LinkDescriptor link = WelmeRenNetService.SplitLink(service.GetLinks().Single());
            Assert.Equal(new[] { "new", "Event", "kept", "ToString", "a", "b" },
                new[] { link.Source, link.Event, link.Dest, link.Method }.Concat(link.Callbacks));

            // The ADL lists loaded types with event signatures such as Event(), and the current
            // instances and links by name.
            string adl = (string)Invoke("GetADL");
            Assert.Contains("<type name=\"" + Void + "\">", adl);
            Assert.Contains("<event signature=\"Event()\" />", adl);
            Assert.Contains("<instance type=\"" + Str + "\" name=\"new\" />", adl);
            Assert.Contains("<link name=\"" + service.GetLinks().Single() + "\" />", adl);
        }

        [Fact]
        public void SchemaOfAnotherKindChangesNothing()
        {
            service.CreateBean(Void, "kept");
            // A root element other than adaptation_schema is ignored. A schema that is not
            // well-formed also changes nothing and does not fail the action.
            Invoke("SetAdaptationSchema", new UPnPArgument("adaptDescr", "<other><delete name='kept'/></other>"));
            Invoke("SetAdaptationSchema", new UPnPArgument("adaptDescr", "<adaptation_schema><delete name='kept'/>"));
            Assert.Equal(new[] { "kept" }, service.GetBeanNames());
        }

        object Invoke(string action, params UPnPArgument[] args)
        {
            // The call goes through the service's UPnP action by name, so the action's argument
            // handling is exercised. In the stub, it runs at once on this thread.
            return service.GetUPnPService().InvokeSync(action, args);
        }
    }
}
