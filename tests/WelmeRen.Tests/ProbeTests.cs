/*
 * Tests the method probes, each of which adds an action to a UPnP service through
 * ModifyDeviceInterface and raises Event when that action is invoked. It also tests a probe that
 * relays its output to ProbeEvent. xUnit builds a fresh instance per test, so each test gets its
 * own started root device with one service, stopped again in Dispose. received collects whatever
 * the handlers get.
 */
using System;
using System.Collections.Generic;
using OpenSource.UPnP;
using WelmeRen.UPnPProbes;
using Xunit;

namespace WelmeRen.Tests
{
    public class ProbeTests : IDisposable
    {
        readonly UPnPDevice device = UPnPDevice.CreateRootDevice(1800, 1.0, "/");
        readonly UPnPService service = new UPnPService(1.0, "Functional", "Functional", true, new object());
        readonly List<object> received = new List<object>();

        public ProbeTests()
        {
            device.AddService(service);
            device.StartDevice();
        }

        public void Dispose()
        {
            device.StopDevice();
        }

        object Invoke(string action, params UPnPArgument[] args)
        {
            // Invokes the action synchronously on the service; the tests check the null result of
            // the probe actions.
            return service.InvokeSync(action, args);
        }

        void AssertArgument(string action, string name, Type type)
        {
            // The action must have exactly one argument. It must be an in argument, not a return
            // value, and be tied to a state variable named A_ARG_TYPE_ plus the action and
            // argument names, with the given .NET type.
            UPnPArgument arg = Assert.Single(service.GetAction(action).Arguments);
            Assert.Equal(new object[] { "in", name, false }, new object[] { arg.Direction, arg.Name, arg.IsReturnValue });
            Assert.Same(service.GetStateVariableObject("A_ARG_TYPE_" + action + "_" + name), arg.RelatedStateVar);
            Assert.Equal(type, arg.RelatedStateVar.GetNetType());
        }

        [Fact]
        public void VoidProbeRaisesItsEventWhenItsActionIsInvoked()
        {
            VoidMethodProbe probe = new VoidMethodProbe();
            probe.Event += () => received.Add("fired");
            probe.ModifyDeviceInterface(service, "Ping");
            // The void probe's action takes no arguments.
            Assert.Empty(service.GetAction("Ping").Arguments);
            Invoke("Ping");
            Assert.Equal(new object[] { "fired" }, received);
        }

        [Fact]
        public void StringProbeRaisesItsEventWithTheStringSent()
        {
            StringMethodProbe probe = new StringMethodProbe();
            probe.Event += s => received.Add(s);
            probe.ModifyDeviceInterface(service, "Say");
            AssertArgument("Say", "inputString", typeof(string));
            Invoke("Say", new UPnPArgument("inputString", "hello"));
            // An int argument raises no event, so only the string call is recorded.
            Invoke("Say", new UPnPArgument("inputString", 5));
            Assert.Equal(new object[] { "hello" }, received);
        }

        [Fact]
        public void BoolProbeRaisesItsEventWithTheBoolSent()
        {
            BoolMethodProbe probe = new BoolMethodProbe();
            probe.Event += b => received.Add(b);
            probe.ModifyDeviceInterface(service, "Switch");
            AssertArgument("Switch", "inputBoolean", typeof(bool));
            Invoke("Switch", new UPnPArgument("inputBoolean", true));
            // A string "true" and a call with no argument raise nothing; only a real bool reaches
            // the handler.
            Invoke("Switch", new UPnPArgument("inputBoolean", "true"));
            Invoke("Switch");
            Assert.Equal(new object[] { true }, received);
        }

        [Fact]
        public void ActionsOfProbesWithoutSubscribersStillComplete()
        {
            new VoidMethodProbe().ModifyDeviceInterface(service, "Ping");
            new StringMethodProbe().ModifyDeviceInterface(service, "Say");
            new BoolMethodProbe().ModifyDeviceInterface(service, "Switch");
            // With no handler attached, each action still completes and returns null.
            Assert.Null(Invoke("Ping"));
            Assert.Null(Invoke("Say", new UPnPArgument("inputString", "hello")));
            Assert.Null(Invoke("Switch", new UPnPArgument("inputBoolean", true)));
        }

        [Fact]
        public void StringEventProbeRelaysItsOutput()
        {
            StringEventProbe probe = new StringEventProbe();
            // Output sent before any handler is attached is dropped, not replayed to a later
            // subscriber.
            probe.Output("nobody listens");
            probe.ProbeEvent += s => received.Add(s);
            probe.Output("hello");
            Assert.Equal(new object[] { "hello" }, received);
        }
    }
}
