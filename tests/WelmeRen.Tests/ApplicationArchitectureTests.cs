/*
 * These tests check the application-architecture classes against the Sample type. MethodInfos is
 * checked for how it classifies Sample's methods, finds overloads, falls back to assignable and
 * generic ones, and judges whether a method can connect to an event. MethodCallInfos is checked
 * for argument checks, equality and text form, and its storage is serialized and rebuilt against
 * beans. The two adapters are checked in both directions between typed events or methods and an
 * object[] handler. LocationAwareTypeDescriptor is checked for keeping a control's Location apart
 * from the control itself. Every lookup goes through one methods array, built once from
 * typeof(Sample).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelmeRen.ApplicationArchitecture;
using Xunit;

namespace WelmeRen.Tests
{
    /// <summary>
    /// The two delegate shapes let the adapters be tried on a void event with two parameters and on
    /// an event that must return an int.
    /// </summary>
    public delegate void Said(string text, int count);
    public delegate int Counted(string text);

    /// <summary>
    /// Each member serves a lookup or call case: an overload pair, a generic method, no parameters,
    /// two ints, an object[] parameter, a chainable Self, an interface and nullable pair, and two
    /// events. Speak and Count raise their events without a null check, so a handler must be hooked
    /// before either is called.
    /// </summary>
    public class Sample
    {
        public event Said Spoken;
        public event Counted Counting;
        public int Value { get; set; }
        [Category("Appearance")]
        public Color Tint { get; set; }
        public void Take(string text) { }
        public void Take(object any) { }
        public T Echo<T>(T x) { return x; }
        public void Nothing() { }
        /// <summary>
        /// Two(4, 2) sets Value to 4 * 10 + 2 = 42, the value GenericCallsReachTheNamedMethod
        /// checks.
        /// </summary>
        public void Two(int a, int b) { Value = a * 10 + b; }
        public void Many(object[] args) { }
        public string Join(string a, string b) { return a + "," + b; }
        public Sample Self() { return this; }
        public void Speak(string text, int count) { Spoken(text, count); }
        public int Count(string text) { return Counting(text); }
        /// <summary>
        /// extra.Value throws when extra is null. The test passes 3, so two items plus 3 gives 5.
        /// </summary>
        public int Size(System.Collections.ICollection items, int? extra) { return items.Count + extra.Value; }
    }

    /// <summary>Sample as a later version, with Take renamed.</summary>
    public class SampleRenamed
    {
        /// <summary>
        /// As a destination bean it has no Take(string), so a saved Take call cannot be rebuilt
        /// against it.
        /// </summary>
        public void Taken(string text) { }
    }

    public class ApplicationArchitectureTests
    {
        static readonly MethodInfos[] methods = MethodInfos.GetMethodInfos(typeof(Sample));

        /// <summary>
        /// Returns the entry for the name and parameter types. The tests expect null when no
        /// overload fits.
        /// </summary>
        static MethodInfos Method(string name, params Type[] types)
        {
            return MethodInfos.GetMethod(methods, name, types);
        }

        [Fact]
        public void MethodsAreClassifiedAndFound()
        {
            // Compiler-named accessors are told apart by their get_, set_, add_ and remove_
            // prefixes. An ordinary method counts as Simple.
            Assert.Equal(new[] { "PropertyGetter", "PropertySetter", "EventAdder", "EventRemover", "Simple" },
                new[] { "get_Value", "set_Value", "add_Spoken", "remove_Spoken", "Nothing" }.Select(n => MethodInfos.GetMethod(methods, n).MethodType.ToString()));
            Assert.Null(MethodInfos.GetMethod(methods, "Missing"));
            // An exact match hands back the very MethodInfo that reflection gives, and looking
            // that MethodInfo up gives an equal entry.
            Assert.Same(typeof(Sample).GetMethod("Take", new[] { typeof(string) }), Method("Take", typeof(string)).MethodInfo);
            Assert.Equal(Method("Take", typeof(string)), MethodInfos.GetMethod(methods, typeof(Sample).GetMethod("Take", new[] { typeof(string) })));
        }

        [Fact]
        public void LookupFallsBackToAssignableAndGenericMethods()
        {
            // No Take(int) exists, so the lookup falls back to Take(object), since an int can be
            // passed as object. Echo is closed over int, so its return type becomes int.
            Assert.Equal(typeof(object), Method("Take", typeof(int)).MethodInfo.GetParameters()[0].ParameterType);
            MethodInfos echo = Method("Echo", typeof(int));
            Assert.Equal(typeof(int), echo.MethodInfo.ReturnType);
            // A string cannot go to Two's int parameter, and one type for two parameters also
            // finds nothing. Many's object[] parameter is expected to accept a lone string.
            Assert.Null(Method("Two", typeof(string), typeof(int)));
            Assert.Null(Method("Two", typeof(int)));
            Assert.NotNull(Method("Many", typeof(string)));
        }

        [Fact]
        public void EventsConnectToMatchingAndParameterlessMethods()
        {
            // Counting passes one string. Take(string) and Take(object) can receive it, Nothing
            // takes nothing and so connects, and Two(int, int) cannot. Two also fails for Spoken,
            // whose first argument is a string.
            EventInfos counting = new EventInfos(typeof(Sample).GetEvent("Counting"));
            Assert.True(Method("Take", typeof(string)).IsConnectable(counting));
            Assert.True(Method("Take", typeof(object)).IsConnectable(counting));
            Assert.True(Method("Nothing").IsConnectable(counting));
            Assert.False(Method("Two", typeof(int), typeof(int)).IsConnectable(counting));
            Assert.False(Method("Two", typeof(int), typeof(int)).IsConnectable(new EventInfos(typeof(Sample).GetEvent("Spoken"))));
        }

        [Fact]
        public void OnlyAppearanceAccessorsHaveTheAppearanceAttribute()
        {
            // Only Tint carries Category("Appearance"), and its getter inherits that. Value and
            // plain methods do not.
            Assert.True(Method("get_Tint").hasAppearanceAttribute());
            Assert.False(Method("get_Value").hasAppearanceAttribute());
            Assert.False(Method("Nothing").hasAppearanceAttribute());
        }

        [Fact]
        public void MethodCallsCheckTheirArgumentsAndCompare()
        {
            MethodInfos two = Method("Two", typeof(int), typeof(int));
            MethodInfos getValue = Method("get_Value");
            // Two needs two argument sources, so one is refused with ArgumentException. Many's
            // single object[] parameter takes three.
            Assert.Throws<ArgumentException>(() => new MethodCallInfos(two, new[] { getValue }));
            new MethodCallInfos(Method("Many", typeof(object[])), new[] { getValue, getValue, getValue });

            Assert.Equal(new MethodCallInfos(two, new[] { getValue, getValue }), new MethodCallInfos(two, new[] { getValue, getValue }));
            // A null argument list compares equal to an empty one, and calls differ by their
            // method or by any argument.
            Assert.Equal(new MethodCallInfos(Method("Nothing"), null), new MethodCallInfos(Method("Nothing"), new MethodInfos[0]));
            Assert.NotEqual(new MethodCallInfos(two, new[] { getValue, getValue }), new MethodCallInfos(two, new[] { getValue, Method("Self") }));
            Assert.NotEqual(new MethodCallInfos(Method("Nothing"), null), new MethodCallInfos(Method("Self"), null));

            // The outer call is Self(), and get_Value is called on its result. The text starts
            // with the last method's return type, then the chain: Int32 Self().get_Value().
            MethodCallInfos chained = new MethodCallInfos(new MethodCallInfos(Method("Self"), null), getValue, null);
            Assert.Equal("Int32 Self().get_Value()", chained.ToString());
        }

        /// <summary>
        /// Serializes the storage form with BinaryFormatter and reads it back. Position must go
        /// back to 0, or Deserialize would start at the end of the stream.
        /// </summary>
        static MethodCallInfosStorage RoundTrip(MethodCallInfos call)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new MethodCallInfosStorage(call));
            stream.Position = 0;
            return (MethodCallInfosStorage)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void SavedCallsAreRestoredAgainstTheirBeans()
        {
            // The restored call is resolved again against the beans' types, so equality shows that
            // each method and argument was found anew.
            InstanceInfos src = new InstanceInfos(new Sample(), "src"), dest = new InstanceInfos(new Sample(), "dest");
            MethodCallInfos call = new MethodCallInfos(Method("Two", typeof(int), typeof(int)), new[] { Method("get_Value"), Method("get_Value") });
            Assert.Equal(call, RoundTrip(call).CreateMethodCallInfos(src, dest));
            MethodCallInfos chained = new MethodCallInfos(new MethodCallInfos(Method("Self"), null), Method("Take", typeof(string)), new[] { Method("ToString") });
            Assert.Equal(chained, RoundTrip(chained).CreateMethodCallInfos(src, dest));

            MethodCallInfosStorage take = RoundTrip(new MethodCallInfos(Method("Take", typeof(string)), null));
            // The saved call names Take, which SampleRenamed does not have, so rebuilding it
            // against that bean throws TypeLoadException.
            Assert.Throws<TypeLoadException>(() => take.CreateMethodCallInfos(src, new InstanceInfos(new SampleRenamed(), "renamed")));
        }

        /// <summary>
        /// Builds a delegate of the event's own handler type, bound to the adapter's instance
        /// method named Input. CreateDelegate throws if no such method fits that signature.
        /// </summary>
        static void Hook(object source, string eventName, object adapter)
        {
            Type handler = source.GetType().GetEvent(eventName).EventHandlerType;
            source.GetType().GetEvent(eventName).AddEventHandler(source, Delegate.CreateDelegate(handler, adapter, "Input"));
        }

        [Fact]
        public void StandardEventsReachTheGenericHandler()
        {
            Sample sample = new Sample();
            object[] received = null;
            // The adapter turns each Spoken raise into a call of Output with the event's arguments
            // as an object array.
            adap_standard_to_generic spoken = new adap_standard_to_generic(typeof(Sample), "Spoken");
            spoken.Output += args => { received = args; return null; };
            Hook(sample, "Spoken", spoken.getAdapter());
            sample.Speak("hi", 2);
            Assert.Equal(new object[] { "hi", 2 }, received);
            Assert.NotEqual(IntPtr.Zero, spoken.getMethodPointer(null));

            adap_standard_to_generic counting = new adap_standard_to_generic(typeof(Sample), "Counting");
            // Output's answer becomes the event's int return value, so "hello" gives 5.
            counting.Output += args => ((string)args[0]).Length;
            Hook(sample, "Counting", counting.getAdapter());
            Assert.Equal(5, sample.Count("hello"));

            // A generic side that answers null (here a void method) gives the return type's default.
            Sample quiet = new Sample();
            adap_standard_to_generic unanswered = new adap_standard_to_generic(typeof(Sample), "Counting");
            unanswered.Output += new adap_generic_to_standard(quiet, "Nothing").input;
            Hook(quiet, "Counting", unanswered.getAdapter());
            Assert.Equal(0, quiet.Count("hello"));
        }

        [Fact]
        public void GenericCallsReachTheNamedMethod()
        {
            Sample sample = new Sample();
            // Join gets only "x", so b comes through as null, and "x" + "," + null is "x,".
            Assert.Equal("x,", new adap_generic_to_standard(sample, "Join").input("x"));
            // Of the three arguments, only 4 and 2 reach Two, which gives Value 42.
            new adap_generic_to_standard(sample, "Two").input(4, 2, 9);
            Assert.Equal(42, sample.Value);
            // An argument that is of an interface or a nullable parameter's type is passed as it is,
            // with no error dialog (that would wait for a click: the call runs aside).
            Task<object> size = Task.Run(() => new adap_generic_to_standard(sample, "Size").input(new List<string> { "a", "b" }, 3));
            // The call runs on a pool thread so that a blocking dialog would show up as Wait
            // returning false after ten seconds, rather than the test hanging.
            Assert.True(size.Wait(10000));
            Assert.Equal(5, size.Result);
            // For a method name that does not exist, input still answers, with the same non-null
            // object on every call.
            adap_generic_to_standard missing = new adap_generic_to_standard(sample, "Missing");
            object answer = missing.input("x");
            Assert.NotNull(answer);
            Assert.Same(answer, missing.input());
        }

        [Fact]
        public void ControlLocationKeepsItsOwnValue()
        {
            Button button = new Button();
            button.Location = new Point(5, 6);
            // Setting Location through the descriptor stores the value in the descriptor and
            // leaves the button where it was. Both GetProperties overloads then read 40, 50. Text
            // is passed through as the type's own descriptor.
            LocationAwareTypeDescriptor descriptor = new LocationAwareTypeDescriptor(new InstanceInfos(button, "button"));
            PropertyDescriptor location = descriptor.GetProperties()["Location"];
            Assert.Equal(new Point(5, 6), location.GetValue(button));
            location.SetValue(button, new Point(40, 50));
            Assert.Equal(new Point(5, 6), button.Location);
            Assert.Equal(new Point(40, 50), descriptor.GetProperties(new Attribute[0])["Location"].GetValue(button));
            Assert.Same(descriptor.GetProperties()["Text"], TypeDescriptor.GetProperties(typeof(Button))["Text"]);

            // The designer edits the bean through the descriptor in a property grid.
            using (Form form = new Form())
            using (PropertyGrid grid = new PropertyGrid())
            {
                form.Controls.Add(grid);
                form.Show();
                grid.SelectedObject = descriptor;
                GridItem item = grid.SelectedGridItem;
                while (item.Parent != null) item = item.Parent;
                GridItem edited = item.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.Label == "Location");
                Assert.Equal(new Point(40, 50), edited.Value);
            }
        }

        [Fact]
        public void OtherBeansKeepTheirTypesProperties()
        {
            LocationAwareTypeDescriptor descriptor = new LocationAwareTypeDescriptor(new InstanceInfos(new Sample(), "sample"));
            // A bean that is not a control gets the same property descriptors that TypeDescriptor
            // gives its type.
            Assert.Equal(TypeDescriptor.GetProperties(typeof(Sample)).Cast<PropertyDescriptor>(), descriptor.GetProperties().Cast<PropertyDescriptor>());
        }
    }
}
