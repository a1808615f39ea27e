/*
 * Reads system information from WMI and turns it into display strings for the plugin SDK's
 * ISysInfo interfaces. WMISysInfo is set up by Create with a WMI class name. LoadInstances then
 * fetches that class and its instances, wraps each in a WMIInstance that shares the class and key
 * field, and calls LoadProperties on it. LoadProperties drops unwanted properties and values,
 * formats the rest through WMI.GetPropertyValue, and stores friendly names, values and
 * descriptions in parallel collections that the lookup members index together. WMI.ExtFormat turns
 * raw values into text using the class's Units, ValueMap, BitMap and BitValues qualifiers.
 */
using System;
using System.Management;
using System.Security.Principal;
using Jalrerel.PluginSDK.DataModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Collections;
using System.IO;

namespace Jalrerel.SysInfo.WMI
{

    #region WMIInstance class (ISysInfoInstance for WMI objects)

    /// <summary>
    /// Wraps one WMI object and holds its formatted properties; WMISysInfo.LoadInstances fills the
    /// fields below and then calls LoadProperties.
    /// </summary>
    public class WMIInstance : MarshalByRefObject, ISysInfoInstance
    {
        /// <summary>
        /// mo is the object whose properties are read and mc its class, shared with the owning
        /// WMISysInfo; mo must be set before LoadProperties runs.
        /// </summary>
        internal ManagementObject mo = null;
        internal ManagementClass mc = null;
        /// <summary>
        /// properties, values and descriptions are parallel, so entry i of each belongs to the same
        /// property; propertyArray is a copy of properties for the Properties getter and stays null
        /// until LoadProperties runs.
        /// </summary>
        internal StringCollection properties = null;
        internal string[] propertyArray = null;
        internal StringCollection values = null;
        internal StringCollection descriptions = null;
        /// <summary>
        /// Raw WMI name of the identifying property; when null, LoadProperties picks one with
        /// WMI.FindKeyProperty.
        /// </summary>
        internal string keyField = null;

        public WMIInstance() { }

        /// <summary>
        /// Returning null gives the remoted object an infinite lease, so a proxy held across the
        /// remoting boundary does not lose it to lease expiry.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        #region ISysInfoInstance members

        /// <summary>
        /// Turns a property name into spaced words: underscores become spaces, and a space goes
        /// before an uppercase letter that starts a lowercase run and before an uppercase letter
        /// that follows a lowercase one. The name must be non-empty, because its first character is
        /// read. For "MaxClockSpeed", positions 3 and 8 are each recorded twice, which gives "Max
        /// Clock  Speed" until the doubled spaces are collapsed to "Max Clock Speed". In an
        /// uppercase run only the last capital starts a new word.
        /// </summary>
        private string Friendlify(string name)
        {
            char c1 = name[0];
            List<int> upperIndexes = new List<int>();
            name = name.Replace("_", " ");
            for (int index = 0; index < name.Length; index++)
            {
                char c2 = name[index];
                // Upper followed by lower: the word starts at the upper letter, one position back.
                if (c1 >= 'A' && c1 <= 'Z' && c2 <= 'z' && c2 >= 'a')
                {
                    upperIndexes.Add(index - 1);
                }
                // Lower followed by upper: the word starts at the current letter.
                if (c1 >= 'a' && c1 <= 'z' && c2 <= 'Z' && c2 >= 'A')
                {
                    upperIndexes.Add(index);
                }
                c1 = c2;
            }
            // Each insertion shifts later positions right by one, so offset adds the number of
            // spaces already inserted; position 0 never gets a leading space.
            int offset = 0;
            foreach (int i in upperIndexes)
            {
                if (i != 0)
                {
                    name = name.Insert(i + offset, " ");
                    offset++;
                }
            }
            // Two passes collapse the double spaces left when both rules record the same position,
            // or when an underscore-turned-space sits before a capital, as in "Ext_Clock".
            name = name.Replace("  ", " ").Replace("  ", " ").Trim();
            // Special cases
            name = name.Replace("SMBIOSBIOS", "SMBIOS BIOS");
            name = name.Replace("Ext Clock", "FSB Clock");
            return name;
        }

        /// <summary>
        /// Searches by name so the class's property and qualifier indexers are only used once the
        /// name is known to exist.
        /// </summary>
        private bool PropertiesContain(PropertyDataCollection pdc, string name)
        {
            foreach (PropertyData pd in pdc)
                if ((pd != null) && (pd.Name.Equals(name)))
                    return true;

            return false;
        }

        private bool QualifiersContain(QualifierDataCollection qdc, string name)
        {
            foreach (QualifierData qd in qdc)
                if ((qd != null) && (qd.Name.Equals(name)))
                    return true;

            return false;
        }

        /// <summary>
        /// Rebuilds the parallel collections from mo, replacing any earlier contents; mc must also
        /// be set when keyField is null, because the key is then looked up on it.
        /// </summary>
        public void LoadProperties()
        {
            if (keyField == null)
                keyField = WMI.FindKeyProperty(mc);

            properties = new StringCollection();
            values = new StringCollection();
            descriptions = new StringCollection();
            
            // Matched by exact, case-sensitive name.
            string[] processOnlyList = new string[] 
            {
                // General
                "Availability",
                "StatusInfo",
                "SupportedSRAM",
                "SystemName",
                
                // CIM_LogicalDevice
                "Capabilities",
                "CapabilityDescriptions",
                "ConfigManagerUserConfig",
                "FileSystemFlagsEx",
                "MaxNumberControlled",
                
                // CIM_Printer
                "PaperSizesSupported",
                "PrinterPaperNames",
                
                // Win32_BIOS
                "BiosCharacteristics",
                
                // Win32_Account
                "SID",
                "SIDType",
                
                // Misc
                "DNSHostName",
                "OEMLogoBitmap"
            };
            List<string> processOnly = new List<string>(processOnlyList);
            
            foreach (PropertyData pd in mo.Properties)
            {
                // A name is skipped when it contains "Index" or "CreationClassName" anywhere,
                // equals "Priority" or "Sources", or is in the list above; the key field gets no
                // exemption from these name rules.
                if (pd.Name.Contains("Index") || 
                    pd.Name.Equals("Priority") ||
                    pd.Name.Contains("CreationClassName") ||
                    pd.Name.Equals("Sources") ||
                    processOnly.Contains(pd.Name))
                {
                    continue;
                }
                // Null values are skipped before formatting, so WMI.GetPropertyValue always
                // receives a value.
                if (pd.Value == null) continue;
                string val = WMI.GetPropertyValue(mc, pd);

                // Formatted values are dropped when they are empty, start with a WMI class prefix,
                // contain hardware identifier fragments, or read "Unknown" or "Other", unless the
                // property is the key field. keyField is non-null here because of the lookup at
                // the top.
                if ((val.Length <= 0 ||
                    val.StartsWith("Win32_") ||
                    val.StartsWith("CIM_") ||
                    val.IndexOf("PCI\\") != -1 ||
                    val.IndexOf("VEN_") != -1 ||
                    val.IndexOf("DEV_") != -1 ||
                    val.IndexOf("SUBSYS_") != -1 ||
                    val.IndexOf("REV_") != -1 ||
                    val.IndexOf("IDE\\") != -1 ||
                    val.IndexOf("USB\\") != -1 ||
                    val.IndexOf("VID_") != -1 ||
                    val.IndexOf("PID_") != -1 ||
                    val.Equals("Unknown") ||
                    val.Equals("Other")) &&
                    !keyField.Equals(pd.Name))
                {
                    continue;
                }

                // Stored under the friendly name, so every later lookup must pass friendly names.
                properties.Add(Friendlify(pd.Name));
                values.Add(val);

                // The description comes from the class property's "Description" qualifier, with
                // the raw name replaced by its friendly form and TRUE/FALSE shown as Yes/No.
                // Without one, an empty entry is added so the three collections stay aligned.
                if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                    PropertiesContain(mc.Properties, pd.Name) &&
                    mc.Properties[pd.Name].Qualifiers != null &&
                    mc.Properties[pd.Name].Qualifiers.Count > 0 &&
                    QualifiersContain(mc.Properties[pd.Name].Qualifiers, "Description") &&
                    mc.Properties[pd.Name].Qualifiers["Description"].Value != null)
                {
                    descriptions.Add(mc.Properties[pd.Name].Qualifiers[
                        "Description"].Value.ToString().Replace(pd.Name,
                        Friendlify(pd.Name)).Replace("TRUE", "Yes").Replace("FALSE",
                        "No"));
                }
                else
                {
                    descriptions.Add("");
                }
            }

            // Snapshot for Properties; later changes to properties do not reach it.
            propertyArray = new string[properties.Count];
            int i = 0;
            foreach (string s in properties)
            {
                propertyArray[i] = s;
                i++;
            }
        }

        /// <summary>
        /// Looks up by friendly name. A property that is unknown or was skipped during loading
        /// gives "". LoadProperties must have run first, or properties is null.
        /// </summary>
        public string GetPropertyValue(string property)
        {
            if (properties.IndexOf(property) == -1)
                return "";
            else
                return values[properties.IndexOf(property)];
        }

        /// <summary>
        /// Same lookup as GetPropertyValue, applied to the description at the shared index.
        /// </summary>
        public string GetPropertyDescription(string property)
        {
            if (properties.IndexOf(property) == -1)
                return "";
            else
                return descriptions[properties.IndexOf(property)];
        }

        /// <summary>
        /// Gets the descriptor value of the instance
        /// </summary>
        public string Descriptor
        {
            get
            {
                // keyField holds a raw WMI name, so this lookup only succeeds when Friendlify
                // leaves the name unchanged, as for "Name" or "Caption". Otherwise the key is
                // looked up again on the class, and if that also has no value the result is
                // "Unknown".
                if (GetPropertyValue(keyField).Length > 0)
                    return GetPropertyValue(keyField);
                else if (GetPropertyValue(WMI.FindKeyProperty(mc)).Length > 0)
                    return GetPropertyValue(
                        WMI.FindKeyProperty(mc));
                else
                    return "Unknown";
            }
        }

        /// <summary>
        /// Gets the description of the instance
        /// </summary>
        public string Description
        {
            get
            {
                // Any exception while reading the class qualifier yields an empty string;
                // otherwise "Win32_" is removed from the text.
                try
                {
                    return mc.Qualifiers["Description"].Value.ToString().Replace("Win32_", "");
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Gets an array of property names for the instance
        /// </summary>
        public string[] Properties
        {
            get
            {
                return propertyArray;
            }
        }

        #endregion
    }

    #endregion
    
    #region WMISysInfo class (ISysInfo for WMI object arrays)

    /// <summary>
    /// Describes one WMI class for the host. Create stores its names, LoadInstances fetches its
    /// instances, and Instances returns them.
    /// </summary>
    public class WMISysInfo : MarshalByRefObject, ISysInfo
    {
        string displayName;
        string category, subCategory;
        string description;
        /// <summary>
        /// className is the WMI class queried; keyField is passed to every instance and may be
        /// null.
        /// </summary>
        string className;
        string keyField;
        /// <summary>
        /// Class fetched by LoadInstances and shared by every instance it creates.
        /// </summary>
        ManagementClass mc = null;
        /// <summary>
        /// instances collects wrappers during loading; instanceArray is the typed copy that
        /// Instances returns, and it stays null until LoadInstances runs.
        /// </summary>
        ArrayList instances;
        ISysInfoInstance[] instanceArray;

        #region ISysInfo members

        public string DisplayName
        {
            get { return displayName; }
        }

        public string Category
        {
            get { return category; }
        }

        public string SubCategory
        {
            get { return subCategory; }
        }

        public string Description
        {
            get
            {
                try
                {
                    // The class is loaded again here with qualifiers included, apart from the
                    // class the instances use, and disposed afterwards, so any lookup failure
                    // ends in an empty description.
                    ManagementNamedValueCollection map = new ManagementNamedValueCollection();
                    map.Add("LocalOnly", false);
                    map.Add("IncludeQualifiers", true);
                    map.Add("ExcludeSystemProperties", false);
                    map.Add("IncludeClassOrigin", true);
                    // Unlike the fetch in LoadInstances, this one requests amended qualifiers and
                    // times out after 30 seconds; description is overwritten on every read.
                    ObjectGetOptions options = new ObjectGetOptions(map, new TimeSpan(0, 0, 0, 30), true);

                    using (ManagementClass descriptionClass = new ManagementClass(className, options))
                        description = descriptionClass.Qualifiers["Description"].Value.ToString().Replace("Win32_", "");
                }
                catch (Exception)
                {
                    description = "";
                }
                return description;
            }
        }

        /// <summary>
        /// Gets an array of instances for the class
        /// </summary>
        public ISysInfoInstance[] Instances
        {
            get { return instanceArray; }
        }

        #endregion

        /// <summary>
        /// Fetches the class and all its instances and rebuilds the instance array; Create must
        /// have set className first. Enumeration errors are logged when the host application is
        /// known, and they leave an empty array instead of propagating.
        /// </summary>
        public void LoadInstances()
        {
            // Disposes the class from an earlier load; instances created by that load still
            // reference it.
            if (mc != null)
            {
                mc.Dispose();
                mc = null;
            }
            instances = new ArrayList();

            ManagementNamedValueCollection map = new ManagementNamedValueCollection();
            map.Add("LocalOnly", true);
            map.Add("IncludeQualifiers", true);
            map.Add("ExcludeSystemProperties", false);
            map.Add("IncludeClassOrigin", true);

            // No timeout on the class fetch, and amended qualifiers are requested.
            ObjectGetOptions options = new ObjectGetOptions(map, TimeSpan.MaxValue, true);
            // Instances are returned semisynchronously and without amended qualifiers.
            EnumerationOptions opts = new EnumerationOptions();
            opts.UseAmendedQualifiers = false;
            opts.ReturnImmediately = true;

            mc = new ManagementClass(className, options);

            if (mc != null)
            {
                ManagementObjectCollection moc = null;
                // If the query fails, the error is logged and moc stays null, so the method ends
                // with an empty array.
                try
                {
                    moc = mc.GetInstances(opts);
                }
                catch (Exception ex)
                {
                    if (Plugin.Application != null)
                        Plugin.Application.WriteLog(this.className + " error = " + ex.ToString());
                }
                if (moc != null)
                {
                    ManagementObject tmp;
                    // Three enumerations probe the collection by moving to the first item and
                    // resetting. Any exception here is logged and ends the load with an empty
                    // array before any instance is built.
                    try
                    {
                        using (ManagementObjectCollection.ManagementObjectEnumerator trial = moc.GetEnumerator())
                            trial.MoveNext();
                        using (ManagementObjectCollection.ManagementObjectEnumerator reset = moc.GetEnumerator())
                            reset.Reset();
                        using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                tmp = (ManagementObject)enumerator.Current;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Plugin.Application != null)
                            Plugin.Application.WriteLog(this.className + " error = " + ex.ToString());
                        this.instanceArray = new WMIInstance[0];
                        return;
                    }
                    try
                    {
                        using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                tmp = (ManagementObject)enumerator.Current;
                                if (tmp != null)
                                {
                                    try
                                    {
                                        // For network adapters, entries whose PhysicalAdapter
                                        // reads false are skipped; a ManagementException while
                                        // reading it is ignored and the adapter is kept.
                                        if (this.className.Equals("Win32_NetworkAdapter") &&
                                            tmp["PhysicalAdapter"] != null &&
                                            tmp["PhysicalAdapter"].ToString().ToLower().Equals("false"))
                                        {
                                            continue;
                                        }
                                    }
                                    catch (ManagementException)
                                    {
                                    }
                                    // Each instance shares this class and key field, and its
                                    // properties load at once, so a failure in any one of them
                                    // discards all instances through the catch below.
                                    WMIInstance inst = new WMIInstance();
                                    inst.mc = this.mc;
                                    inst.mo = tmp;
                                    inst.keyField = this.keyField;
                                    inst.LoadProperties();
                                    instances.Add(inst);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Plugin.Application != null)
                            Plugin.Application.WriteLog("CRITICAL! " + this.className + " error = " + ex.ToString());
                        this.instanceArray = new WMIInstance[0];
                        return;
                    }
                }
            }

            // Build the instance array
            this.instanceArray = new WMIInstance[this.instances.Count];
            // Copies the collected wrappers; when no collection was returned the count is zero and
            // the array is empty.
            for (int i = 0; i < this.instances.Count; i++)
            {
                this.instanceArray[i] = (ISysInfoInstance)this.instances[i];
            }
        }

        #region Create methods

        /// <summary>
        /// Stores names only and makes no WMI call. keyField keeps its previous value, null on a
        /// new object, so each instance then chooses its own key.
        /// </summary>
        public void Create(string displayName, string category, string subCategory, string className)
        {
            this.category = category;
            this.className = className;
            this.displayName = displayName;
            this.subCategory = subCategory;
        }

        /// <summary>
        /// Same as above, but also fixes the key property that every instance uses for its
        /// descriptor.
        /// </summary>
        public void Create(string displayName, string category, string subCategory, string className, string keyField)
        {
            this.category = category;
            this.className = className;
            this.displayName = displayName;
            this.subCategory = subCategory;
            this.keyField = keyField;
        }
        #endregion

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }

    #endregion

    #region WMI class

    /// <summary>
    /// Static helpers for key selection and value formatting; the private constructor prevents
    /// instances.
    /// </summary>
    public class WMI
    {
        private WMI()
        {
        }

        /// <summary>
        /// Returns the first property whose "key" qualifier reads true. A key ending in "DeviceID"
        /// or "Domain" is replaced by "Caption" when the class has it, or else by "Name". With no
        /// key at all the result is "Name", whether or not the class has that property. mc must be
        /// non-null.
        /// </summary>
        public static string FindKeyProperty(ManagementClass mc)
        {
            foreach (PropertyData pd in mc.Properties)
            {
                foreach (QualifierData qd in pd.Qualifiers)
                {
                    // Compared case-insensitively, so a qualifier value of "True" matches.
                    if (qd.Name.Equals("key") && qd.Value.ToString().ToLower().StartsWith("true"))
                    {
                        if (pd.Name.EndsWith("DeviceID") || pd.Name.EndsWith("Domain"))
                        {
                            if (mc.Properties != null && mc.Properties.Count > 0 &&
                                mc.Properties["Caption"] != null)
                            {
                                return "Caption";
                            }
                            if (mc.Properties != null && mc.Properties.Count > 0 &&
                                mc.Properties["Name"] != null)
                            {
                                return "Name";
                            }
                        }

                        return pd.Name;
                    }
                }
            }
            return "Name";
        }

        /// <summary>
        /// Same name search as the one in WMIInstance; it guards the qualifier lookups in
        /// ExtFormat.
        /// </summary>
        private static bool PropertiesContain(PropertyDataCollection pdc, string name)
        {
            foreach (PropertyData pd in pdc)
                if ((pd != null) && (pd.Name.Equals(name)))
                    return true;

            return false;
        }

        private static bool QualifiersContain(QualifierDataCollection qdc, string name)
        {
            foreach (QualifierData qd in qdc)
                if ((qd != null) && (qd.Name.Equals(name)))
                    return true;

            return false;
        }

        /// <summary>
        /// Formats one value by checking the property's qualifiers in order: Units, ValueMap with
        /// Values, BitMap with BitValues, Values alone, BitValues alone, then plain numeric
        /// scaling. The Units branch always returns, while the mapping branches fall through to the
        /// next check when nothing matches. A null mc leads straight to numeric scaling.
        /// </summary>
        private static string ExtFormat(ManagementClass mc, string name, object val)
        {
            if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                PropertiesContain(mc.Properties, name) &&
                mc.Properties[name].Qualifiers != null &&
                mc.Properties[name].Qualifiers.Count > 0 &&
                QualifiersContain(mc.Properties[name].Qualifiers, "Units") &&
                mc.Properties[name].Qualifiers["Units"].Value != null)
            {
                string unitValue = mc.Properties[name].Qualifiers["Units"].Value.ToString();
                // Byte counts scale by powers of 1024, rounded to one decimal: 1536 gives "1.5 KB"
                // and 3221225472 gives "3 GB". Below 1024 no branch matches, so the value reaches
                // the generic unit text, as in "512 Bytes".
                if (unitValue.Equals("Bytes"))
                {
                    double bytes = double.Parse(val.ToString());

                    if (bytes < Math.Pow(2, 20) && bytes >= Math.Pow(2, 10)) //KiB
                    {
                        bytes = bytes / Math.Pow(2, 10);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " KB";
                    }
                    else if (bytes < Math.Pow(2, 30) && bytes >= Math.Pow(2, 20)) //MiB
                    {
                        bytes = bytes / Math.Pow(2, 20);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " MB";
                    }
                    else if (bytes < Math.Pow(2, 40) && bytes >= Math.Pow(2, 30)) //GiB
                    {
                        bytes = bytes / Math.Pow(2, 30);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " GB";
                    }
                    else if (bytes < Math.Pow(2, 50) && bytes >= Math.Pow(2, 40)) //TiB
                    {
                        bytes = bytes / Math.Pow(2, 40);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " TB";
                    }
                    else if (bytes < Math.Pow(2, 60) && bytes >= Math.Pow(2, 50)) //PiB
                    {
                        bytes = bytes / Math.Pow(2, 50);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " PB";
                    }
                    else if (bytes >= Math.Pow(2, 60)) //EiB
                    {
                        bytes = bytes / Math.Pow(2, 60);
                        bytes = Math.Round(bytes, 1);
                        return bytes.ToString() + " EB";
                    }
                }
                // Kilobyte and megabyte counts start one and two steps higher on the same scale:
                // 2048 kilobytes gives "2 MB" and 4096 megabytes gives "4 GB". Values under 1024
                // keep their number with the unit spelled as in the qualifier.
                if (unitValue.ToLower().Equals("kilobytes"))
                {
                    double kilobytes = double.Parse(val.ToString());
                    if (kilobytes < Math.Pow(2, 20) && kilobytes >= Math.Pow(2, 10)) //MiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 10);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " MB";
                    }
                    else if (kilobytes < Math.Pow(2, 30) && kilobytes >= Math.Pow(2, 20)) //GiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 20);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " GB";
                    }
                    else if (kilobytes < Math.Pow(2, 40) && kilobytes >= Math.Pow(2, 30)) //TiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 30);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " TB";
                    }
                    else if (kilobytes < Math.Pow(2, 50) && kilobytes >= Math.Pow(2, 40)) //PiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 40);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " PB";
                    }
                    else if (kilobytes < Math.Pow(2, 60) && kilobytes >= Math.Pow(2, 50)) //EiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 50);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " EB";
                    }
                    else if (kilobytes >= Math.Pow(2, 60)) //ZiB
                    {
                        kilobytes = kilobytes / Math.Pow(2, 60);
                        kilobytes = Math.Round(kilobytes, 1);
                        return kilobytes.ToString() + " ZB";
                    }
                }
                if (unitValue.ToLower().Equals("megabytes"))
                {
                    double megabytes = double.Parse(val.ToString());
                    if (megabytes < Math.Pow(2, 20) && megabytes >= Math.Pow(2, 10)) //GiB
                    {
                        megabytes = megabytes / Math.Pow(2, 10);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " GB";
                    }
                    else if (megabytes < Math.Pow(2, 30) && megabytes >= Math.Pow(2, 20)) //TiB
                    {
                        megabytes = megabytes / Math.Pow(2, 20);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " TB";
                    }
                    else if (megabytes < Math.Pow(2, 40) && megabytes >= Math.Pow(2, 30)) //PiB
                    {
                        megabytes = megabytes / Math.Pow(2, 30);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " PB";
                    }
                    else if (megabytes < Math.Pow(2, 50) && megabytes >= Math.Pow(2, 40)) //EiB
                    {
                        megabytes = megabytes / Math.Pow(2, 40);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " EB";
                    }
                    else if (megabytes < Math.Pow(2, 60) && megabytes >= Math.Pow(2, 50)) //ZiB
                    {
                        megabytes = megabytes / Math.Pow(2, 50);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " ZB";
                    }
                    else if (megabytes >= Math.Pow(2, 60)) //YiB
                    {
                        megabytes = megabytes / Math.Pow(2, 60);
                        megabytes = Math.Round(megabytes, 1);
                        return megabytes.ToString() + " YB";
                    }
                }
                // Tenths of a volt are divided by ten, so 33 gives "3.3 Volts".
                if (unitValue.ToLower().Equals("tenth-volts"))
                {
                    double volts = double.Parse(val.ToString());
                    volts = volts / 10;
                    return volts.ToString() + " Volts";
                }



                // A "Speed" property in nanoseconds is shown as MHz when it is 100 or more; any
                // other nanosecond value falls to the generic unit text below.
                if (unitValue.ToLower().Equals("nanoseconds"))
                {
                    if (name.ToLower().Equals("speed"))
                    {
                        if (double.Parse(val.ToString()) >= 100)
                        {
                            return val.ToString() + " MHz";
                        }
                    }
                }
                // Any other unit is appended as the qualifier spells it, so every value with a
                // Units qualifier returns in this branch.
                if (unitValue.ToLower().Equals("megahertz"))
                {
                    return val.ToString() + " MHz";
                }
                else
                {
                    return val.ToString() + " " + unitValue;
                }

            }
            else if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                    PropertiesContain(mc.Properties, name) &&
                    mc.Properties[name].Qualifiers != null &&
                    mc.Properties[name].Qualifiers.Count > 0 &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "Values") &&
                    mc.Properties[name].Qualifiers["Values"].Value != null &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "ValueMap") &&
                    mc.Properties[name].Qualifiers["ValueMap"].Value != null)
            {
                // ValueMap and Values are parallel arrays: the label returned is the one at the
                // index of the first ValueMap entry whose text equals the value's text. With no
                // match, control continues to the checks below.
                Array mapping = (Array)mc.Properties[name].Qualifiers["ValueMap"].Value;
                Array values = (Array)mc.Properties[name].Qualifiers["Values"].Value;

                int i = 0;
                foreach (Object o in mapping)
                {
                    if (o.ToString().Equals(val.ToString()))
                    {
                        return values.GetValue(i).ToString();
                    }
                    i++;
                }
            }
            if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                    PropertiesContain(mc.Properties, name) &&
                    mc.Properties[name].Qualifiers != null &&
                    mc.Properties[name].Qualifiers.Count > 0 &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "BitValues") &&
                    mc.Properties[name].Qualifiers["BitValues"].Value != null &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "BitMap") &&
                    mc.Properties[name].Qualifiers["BitMap"].Value != null)
            {
                // For BitMap {"0","3"} and a value of 8, bit 3 is set, so the second label is
                // returned. The value must convert to a non-negative integer, and with no mapped
                // bit set control falls through.
                Array mapping = (Array)mc.Properties[name].Qualifiers["BitMap"].Value;
                Array values = (Array)mc.Properties[name].Qualifiers["BitValues"].Value;

                int i = 0;
                foreach (Object o in mapping)
                {
                    // BitMap holds bit positions: the label of the first bit set in the value is
                    // returned.
                    if (((Convert.ToUInt64(val) >> int.Parse(o.ToString())) & 1) == 1)
                    {
                        return values.GetValue(i).ToString();
                    }
                    i++;
                }
            }
            if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                    PropertiesContain(mc.Properties, name) &&
                    mc.Properties[name].Qualifiers != null &&
                    mc.Properties[name].Qualifiers.Count > 0 &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "Values") &&
                    mc.Properties[name].Qualifiers["Values"].Value != null)
            {
                // Without a matching ValueMap entry, the value itself is the index: 2 returns the
                // third label, and a value outside the array falls through. This also runs when a
                // ValueMap exists but nothing matched, and the value must parse as an int.
                Array values = (Array)mc.Properties[name].Qualifiers["Values"].Value;

                int i = 0;
                while (i < values.Length)
                {
                    if (int.Parse(val.ToString()) == i)
                    {
                        return values.GetValue(i).ToString();
                    }

                    i++;
                }
            }
            if (mc != null && mc.Properties != null && mc.Properties.Count > 0 &&
                    PropertiesContain(mc.Properties, name) &&
                    mc.Properties[name].Qualifiers != null &&
                    mc.Properties[name].Qualifiers.Count > 0 &&
                    QualifiersContain(mc.Properties[name].Qualifiers, "BitValues") &&
                    mc.Properties[name].Qualifiers["BitValues"].Value != null)
            {
                // A power-of-two value returns its single label; other values list the label of
                // every set bit, joined by commas. With labels A, B, C, a value of 4 returns "C",
                // 5 returns "A, C" and 0 returns an empty string.
                string res = "";
                Array values = (Array)mc.Properties[name].Qualifiers["BitValues"].Value;

                int i = 0;
                while (i < values.Length)
                {
                    if (int.Parse(val.ToString()) == Math.Pow(2, i))
                    {
                        return values.GetValue(i).ToString();
                    }

                    if ((int.Parse(val.ToString()) & (int)Math.Pow(2, i)) != 0)
                    {
                        res += values.GetValue(i).ToString() + ", ";
                    }

                    i++;
                }
                if (res.EndsWith(", "))
                {
                    res = res.Remove(res.Length - 2, 2);
                }
                return res;
            }
            else
            {
                // Plain numbers of 16384 or more are divided by 1024 per step and rounded to whole
                // units with group separators: 20000 gives "20 K", 2^24 gives "16 M" and 2^34
                // gives "16 G". Smaller and non-numeric values are returned as their text.
                double bytes = 0;
                if (double.TryParse(val.ToString(), out bytes))
                {
                    if (bytes < Math.Pow(2, 24) && bytes >= Math.Pow(2, 14)) //K
                    {
                        bytes = bytes / Math.Pow(2, 10);
                        bytes = Math.Round(bytes, 0);
                        return bytes.ToString("N0") + " K";
                    }
                    else if (bytes < Math.Pow(2, 34) && bytes >= Math.Pow(2, 24)) //M
                    {
                        bytes = bytes / Math.Pow(2, 20);
                        bytes = Math.Round(bytes, 0);
                        return bytes.ToString("N0") + " M";
                    }
                    else if (bytes >= Math.Pow(2, 34)) //G
                    {
                        bytes = bytes / Math.Pow(2, 30);
                        bytes = Math.Round(bytes, 0);
                        return bytes.ToString("N0") + " G";
                    }
                }
                return val.ToString();
            }
        }

        /// <summary>
        /// Converts one property to display text by its CIM type. Non-array values go through
        /// ExtFormat unless they are strings, booleans, datetimes or references. pd.Value must be
        /// non-null; LoadProperties and the reference branch check this before calling.
        /// </summary>
        public static string GetPropertyValue(ManagementClass mc, PropertyData pd)
        {
            if (pd.IsArray)
            {
                Array array = (Array)pd.Value;
                StringBuilder sb = new StringBuilder();
                int i = 0;
                bool truncated = false;
                foreach (Object o in array)
                {
                    sb.Append(ExtFormat(mc, pd.Name, o) + ", ");
                    i++;
                    // At most 15 elements are formatted: a 20-element array yields the first 15
                    // followed by " ...", while an array of exactly 15 is shown whole.
                    if (i == 15 && array.Length > 15)
                    {
                        truncated = true;
                        break;
                    }
                }
                try
                {
                    // Removes the separator after the last element; an empty array yields an empty
                    // string.
                    if (sb.ToString().EndsWith(", "))
                    {
                        sb = sb.Remove(sb.Length - 2, 2);
                    }
                }
                catch (Exception)
                {
                }
                if (truncated) sb.Append(" ...");

                return sb.ToString();
            }
            else
            {
                if (pd.Type.Equals(CimType.String))
                {
                    // String values are only trimmed; no unit or mapping is applied.
                    return pd.Value.ToString().Trim();
                }
                else if (pd.Type.Equals(CimType.Boolean))
                {
                    // Boolean text True/False becomes Yes/No.
                    return pd.Value.ToString().Replace("False", "No").Replace("True", "Yes");
                }
                else if (pd.Type.Equals(CimType.DateTime))
                {
                    // CIM datetimes end in a sign and three offset digits. Removing those four
                    // characters leaves text matching this format, so the time is shown as
                    // recorded with no offset adjustment, using current-culture day and month
                    // names.
                    string format = "yyyyMMddHHmmss.ffffff";
                    string dt = pd.Value.ToString();
                    dt = dt.Remove(dt.Length - 4, 4);
                    return DateTime.ParseExact(dt, format, null).ToString("dddd, MMMM d, yyyy h:mm:ss tt");
                }
                else if (pd.Type.Equals(CimType.Reference) || pd.Type.Equals(CimType.Object))
                {
                    string val = "";
                    // Each reference opens another management object and class, and both are
                    // disposed once the key value has been read, or its reading failed. A key
                    // with no value reads as empty, as properties with no value are skipped.
                    using (ManagementObject referenced = new ManagementObject(pd.Value.ToString()))
                    using (ManagementClass referencedClass = new ManagementClass(referenced.ClassPath))
                    {
                        // The referenced object's own class picks its key, and that key's value is
                        // formatted recursively with the same rules.
                        string keyField = FindKeyProperty(referencedClass);
                        if (referenced.Properties[keyField].Value != null)
                            val = GetPropertyValue(referencedClass, referenced.Properties[keyField]);
                    }
                    return val;
                }
                else
                {
                    // Numbers and other scalar types get qualifier-based formatting.
                    return ExtFormat(mc, pd.Name, pd.Value);
                }
            }
        }
    }

    #endregion
}
