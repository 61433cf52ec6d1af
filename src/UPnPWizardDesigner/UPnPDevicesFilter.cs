using System;
using System.Collections.Generic;
using System.Linq;
using OpenSource.UPnP;

using WelmeRen.Util;

namespace UPnPWizardDesigner
{
    /// <summary>
    /// Class for keeping track of unique UPnP devices (based on deviceURN).
    /// Also, it keeps track filtering values to look-up specific devices.
    /// </summary>
    public class UPnPDevicesFilter
    {
        /// <summary>
        /// UPnPDevices hash set
        /// </summary>
        private HashSet<UPnPDevice> mDevices;

        /// <summary>
        /// Filters dictionary (the boolean value indicats if the filter is enabled or not.
        /// </summary>
        private Dictionary<String, bool> mFilters;

        /// <summary>
        /// Contructor
        /// </summary>
        public UPnPDevicesFilter()
        {
            // Instantiate device's set
            mDevices = new HashSet<UPnPDevice>();

            // Instantiate filters set
            mFilters = new Dictionary<string, bool>();

            // Load default filters/values
            LoadFilters();
            // Logs the filters just loaded from settings. An empty or missing setting logs the
            // empty message.
            PrintFilters();
        }

        /// <summary>
        /// Load settings from .NET property file (UPnPWizardDesigner.Properties.Settings )
        /// </summary>
        public void LoadFilters()
        {
            // Clear previous filters
            mFilters.Clear();

            // Get the persisted filters as string
            String persistedFilters = UPnPWizardDesigner.Properties.Settings.Default.Filters;

            // Split string, separating filters found '|'
            String[] tokens = persistedFilters.Split('|');

            // Saved strings end with '|', so "a|b|" splits into "a", "b" and "". The empty token
            // is skipped. A repeated token such as "a|a|" makes Add throw ArgumentException.
            foreach (String aFilter in tokens)
            {
                // Check for empty strings
                if (aFilter != "")
                {
                    // Add filter to the dictionary
                    mFilters.Add(aFilter, true); // the filter is enabled by default
                }
            }
        }

        /// <summary>
        /// Save UPnP filter list with their values to the application settings
        /// Note: Only save the filters enabled
        /// </summary>
        public void SaveFilters()
        {
            // Initialize an empty string
            String filterString = "";

            // Go through the dictionary building the string
            foreach (KeyValuePair<String, bool> kvp in mFilters)
            {
                // Only save the values if they are enabled (value == true)
                if (kvp.Value)
                {
                    // Only enabled filters are written, so disabled filters are lost after a save
                    // and reload. A key that contains '|' comes back as separate filters.
                    filterString += kvp.Key + "|";
                }
            }

            // Set the string as the new filters to be saved
            UPnPWizardDesigner.Properties.Settings.Default.Filters = filterString;

            // .Save() method saves any changes made to the settings
            UPnPWizardDesigner.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Add a new UPnPDevice to the list
        /// </summary>
        /// <param name="device">UPnP device to add to the list</param>
        public void AddDevice(UPnPDevice device)
        {
            // Add device if it doesn't exist
            if (mDevices.Contains(device) == false)
            {
                // Duplicates are decided by UPnPDevice equality as the default comparer sees it,
                // not by DeviceURN.
                mDevices.Add(device);
            }
        }

        /// <summary>
        /// Remove device from the list
        /// </summary>
        /// <param name="device">UPnP device to remove from the list</param>
        public void RemoveDevice(UPnPDevice device)
        {
            // Remove device only if it is found
            if (mDevices.Contains(device))
            {
                mDevices.Remove(device);
            }
        }

        /// <summary>
        /// Remove all devices
        /// </summary>
        public void ClearDevice()
        {
            mDevices.Clear();
        }

        /// <summary>
        /// Check UPnP device list against Filters list
        /// </summary>
        /// <remarks>
        /// foreach device in UPNPCollection do
        ///     if the deviceUrn is not an enabled filter then
        ///         add to returnDeviceList
        ///     endif
        /// endfor
        ///
        /// return returnDeviceList
        /// </remarks>
        /// <returns>
        /// List of UPnPDevice filtered by the enabled filters
        /// </returns>
        public List<UPnPDevice> CheckDevicesAgainstFilters()
        {
            List<UPnPDevice> filteredDevices = new List<UPnPDevice>();
            // HashSet enumeration order is unspecified, so the order of the result is not
            // guaranteed.
            foreach (UPnPDevice device in mDevices)
            {
                // filter devices if filter is enabled ( GetFilterValue(device.deviceURN) is true )
                if (GetFilterValue(device.DeviceURN) == false)
                {
                    filteredDevices.Add(device);
                }
            }
            return filteredDevices;
        }

        /// <summary>
        /// Add a new filter to the list
        /// </summary>
        /// <param name="filter">String containing the filter to add</param>
        public void AddFilter(String filter)
        {
            // Check if the filter is null or empty
            if (String.IsNullOrEmpty(filter) == false)
            {
                // Check if the filters exists and add it if not
                if (mFilters.ContainsKey(filter) == false)
                {
                    // New filters start disabled, so they stay out of the saved settings until
                    // SetFilterValue enables them. Loaded filters start enabled instead.
                    mFilters.Add(filter, false);
                }
            }
        }

        /// <summary>
        /// Remove filter from the list
        /// </summary>
        /// <param name="filter">String containing the filter</param>
        public void RemoveFilter(String filter)
        {
            // Check if the filter is null or empty
            if (String.IsNullOrEmpty(filter) == false)
            {
                // Removing a filter that is not present does nothing; it does not throw.
                mFilters.Remove(filter);
            }
        }
        
        /// <summary>
        /// Check if a filter is in the lter list
        /// </summary>
        /// <param name="filter">String containing the filter to test</param>
        /// <returns>True if the filter is found, otherwise False</returns>
        public bool Contains(string filter)
        {
            // Check if the filter is not null or empty
            if (String.IsNullOrEmpty(filter) == false)
            {
                // Keys use the default string comparer, so matching is ordinal and case-sensitive.
                return mFilters.ContainsKey(filter);
            }

            return false;
        }

        /// <summary>
        /// Get the filter list in a List form
        /// </summary>
        /// <returns>List<String> containing the filter list</returns>
        public List<String> GetFilterList()
        {
            // Create a new list and populate it with the dictionary keys
            return new List<string>(mFilters.Keys);
        }

        /// <summary>
        /// Get the value for the 'filter'
        /// </summary>
        /// <param name="filter">String containing the filter to search for</param>
        /// <returns>
        /// True if the filter is found and it's value is true, False otherwise
        /// </returns>
        public bool GetFilterValue(String filter)
        {
            // Check if the filter is not null or empty
            if (String.IsNullOrEmpty(filter) == false)
            {
                bool val;
                if (mFilters.TryGetValue(filter, out val))
                {
                    // An existing but disabled filter returns false, the same as an absent one.
                    return val;
                }
            }

            // returns false by default
            return false;
        }

        /// <summary>
        /// Set the value for a filter
        /// </summary>
        /// <param name="filter">String containing the filter to search for</param>
        /// <param name="val">Boolean to set the filter's value</param>
        public void SetFilterValue(String filter, Boolean val)
        {
            // Check if the filter is not null or empty
            if (String.IsNullOrEmpty(filter) == false)
            {
                // The indexer adds a missing key, so this can create a filter as well as change
                // one.
                mFilters[filter] = val;
            }
        }

        /// <summary>
        /// Print to log file the UPnP devices filter list
        /// </summary>
        public void PrintFilters()
        {
            // Print the dictionary state
            if (mFilters.Count != 0)
            {
                Logger.Info("UPnP Filters Dictionary: ");
                foreach (KeyValuePair<String, bool> kvp in mFilters)
                {
                    Logger.Info("  {0} = {1}", kvp.Key, kvp.Value);
                }
            }
            else
            {
                Logger.Info("UPnP Filters Dictionary is empty.");
            }
        }
    }
}
