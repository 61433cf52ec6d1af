// The host's part, and no more: a container holding the library's probe types is published as a
// structural device; a controller finds it and reports its changes; the container is then driven
// through its WelmeRenNetService.
using System;
using System.Linq;
using WelmeRen.Stubs;
using WelmeRen.UPnPDesignComponent;
using WelmeRen.UPnPProbes;

class Program
{
    static void Main()
    {
        InMemoryContainer container = new InMemoryContainer();
        // InMemoryContainer loads the types in that file, skips the ones it already holds, and
        // raises TYPE_LOAD with the file name.
        container.LoadType(typeof(StringEventProbe).Assembly.Location);
        WelmeRenNetControlDevice device = new WelmeRenNetControlDevice("example", container);

        WelmeRenNetController controller = new WelmeRenNetController();
        // The handlers are set before device.Start(). The stub UPnP stack announces a started
        // device synchronously inside StartDevice, so the found message can arrive during Start
        // itself.
        controller.SetOnAddedWelmeRenStructuralHandler((cp, d) => Console.WriteLine("> container found: " + d.FriendlyName));
        controller.SetOnRemovedWelmeRenStructuralHandler((cp, d) => Console.WriteLine("> container gone: " + d.FriendlyName));
        controller.SetNewBeanHandler((s, name, type) => Console.WriteLine("> new bean: " + name + " (" + type + ")"));
        controller.SetNewLinkHandler((s, name) => Console.WriteLine("> new link: " + name));
        controller.SetDelLinkHandler((s, name) => Console.WriteLine("> link removed: " + name));
        device.Start();

        // Single() throws unless the controller holds exactly one service. Here the one container
        // started in this process is all there is to find.
        WelmeRenNetService service = controller.Services.Single();
        service.CreateBean("WelmeRen.UPnPProbes.StringMethodProbe", "input");
        service.CreateBean("WelmeRen.UPnPProbes.StringEventProbe", "output");
        service.CreateLink("input", "Event", "output", "Output", "");
        foreach (BeanStruct bean in service.GetBeans())
            Console.WriteLine("bean {0}: {1}", bean.Name, bean.Type);
        // With no callbacks, LinkInfos joins the parts with "::", giving
        // LINK::input::Event::output::Output, and SplitLink reads that name back into its parts.
        string link = service.GetLinks().Single();
        LinkDescriptor parts = WelmeRenNetService.SplitLink(link);
        Console.WriteLine("link {0}.{1} -> {2}.{3}", parts.Source, parts.Event, parts.Dest, parts.Method);
        // The container lists every public instance method, including inherited ones such as
        // ToString, in the form name(types):return type.
        foreach (PortSignature method in service.GetTypeMethods("WelmeRen.UPnPProbes.StringEventProbe"))
            Console.WriteLine("method {0}({1}): {2}", method.Name, string.Join(", ", method.Types), method.ReturnType);
        service.RemoveLink(link);
        device.Stop();
    }
}
