/*
 * Tests UPnPDevicesFilter, which holds the devices added to it and a list of URN filters, each
 * with an on/off flag. CheckDevicesAgainstFilters returns the devices whose URN is not an enabled
 * filter. SaveFilters stores the enabled names in the Filters application setting, and a newly
 * constructed filter reads them back. That setting persists between runs, so each test starts from
 * an empty one.
 */
using System.Linq;
using OpenSource.UPnP;
using UPnPWizardDesigner;
using Xunit;

namespace WelmeRen.Tests
{
    public class DevicesFilterTests
    {
        static UPnPDevice Device(string urn)
        {
            UPnPDevice device = UPnPDevice.CreateRootDevice(1800, 1.0, "/");
            device.DeviceURN = urn;
            return device;
        }

        // The saved filters outlive a run: each filter starts from an empty setting.
        static UPnPDevicesFilter NewFilter()
        {
            UPnPWizardDesigner.Properties.Settings.Default.Filters = "";
            return new UPnPDevicesFilter();
        }

        [Fact]
        public void DevicesWhoseUrnIsAnEnabledFilterAreDropped()
        {
            UPnPDevicesFilter filter = NewFilter();
            // lamp and lamp2 share a URN, and tv is added twice below.
            UPnPDevice lamp = Device("urn:lamp"), lamp2 = Device("urn:lamp"), tv = Device("urn:tv"), radio = Device("urn:radio");
            foreach (UPnPDevice d in new[] { lamp, lamp2, tv, radio, tv })
                filter.AddDevice(d);
            // Setting a value on a name not yet listed adds it as enabled, while AddFilter adds tv
            // disabled, so tv is kept.
            filter.SetFilterValue("urn:lamp", true);
            filter.AddFilter("urn:tv");
            // tv comes back once though it was added twice. The ordering only puts radio last,
            // since the result order is not fixed.
            Assert.Equal(new[] { tv, radio }, filter.CheckDevicesAgainstFilters().OrderBy(d => d.DeviceURN == "urn:radio"));

            filter.RemoveDevice(radio);
            // Removing a device that is already gone changes nothing.
            filter.RemoveDevice(radio);
            Assert.Equal(new[] { tv }, filter.CheckDevicesAgainstFilters());
            filter.ClearDevice();
            Assert.Empty(filter.CheckDevicesAgainstFilters());
        }

        [Fact]
        public void FilterValuesForPresentAbsentNullAndEmptyNames()
        {
            UPnPDevicesFilter filter = NewFilter();
            filter.AddFilter("urn:a");
            // Empty and null names are not added.
            filter.AddFilter("");
            filter.AddFilter(null);
            Assert.Equal(new[] { "urn:a" }, filter.GetFilterList());
            Assert.False(filter.GetFilterValue("urn:a"));
            filter.SetFilterValue("urn:a", true);
            // Adding a name that is already listed keeps it enabled.
            filter.AddFilter("urn:a");
            Assert.True(filter.GetFilterValue("urn:a"));
            Assert.True(filter.Contains("urn:a"));
            Assert.False(filter.Contains("urn:b") || filter.Contains("") || filter.Contains(null));
            Assert.False(filter.GetFilterValue("urn:b") || filter.GetFilterValue("") || filter.GetFilterValue(null));
            // These calls with a null or unknown name leave the list as it was.
            filter.SetFilterValue(null, true);
            filter.RemoveFilter("urn:b");
            filter.RemoveFilter(null);
            Assert.Equal(new[] { "urn:a" }, filter.GetFilterList());
            filter.RemoveFilter("urn:a");
            Assert.Empty(filter.GetFilterList());
        }

        [Fact]
        public void SavedFiltersComeBackEnabledAndDisabledOnesAreGone()
        {
            UPnPDevicesFilter filter = NewFilter();
            filter.SetFilterValue("urn:on", true);
            filter.AddFilter("urn:off");
            filter.SetFilterValue("urn:on2", true);
            filter.SaveFilters();
            // Each enabled name is followed by a bar, in the order added; the disabled urn:off is
            // not saved.
            Assert.Equal("urn:on|urn:on2|", UPnPWizardDesigner.Properties.Settings.Default.Filters);

            // Reload rereads the setting, so the new filter is built from the saved string.
            UPnPWizardDesigner.Properties.Settings.Default.Reload();
            UPnPDevicesFilter loaded = new UPnPDevicesFilter();
            Assert.Equal(new[] { "urn:on", "urn:on2" }, loaded.GetFilterList());
            Assert.True(loaded.GetFilterValue("urn:on") && loaded.GetFilterValue("urn:on2"));
            // Loading into the filter that held urn:off drops it, so loading keeps no name that is
            // missing from the setting.
            filter.LoadFilters();
            Assert.False(filter.Contains("urn:off"));
        }
    }
}
