/*
 * Builds WQL SELECT queries over a given class in the root\CIMV2 namespace, optionally with a
 * WHERE clause written by the caller, and runs them with ManagementObjectSearcher. The resulting
 * instances are flattened into lists, arrays or single strings. Each method catches every
 * exception and returns what it has built so far or a fixed empty fallback. The class name and
 * filter are joined into the query text as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace QUABEVEL
{
    public static class Class_WMI
    {
        /// <summary>
        /// One property as a name/value pair. GetWMI stores a null WMI value as "".
        /// </summary>
        public struct Struct_WMI
        {
            private string _Name;
            private object _Value;
            public string Name { get { return _Name; } set { _Name = value; } }
            public object Value { get { return _Value; } set { _Value = value; } }
        };

        // Receive all specific class infor and split to struct...
        internal static List<Struct_WMI>[] GetWMI(string ClassName, string Filter)
        {
            // If the query fails before the array is sized, callers get an empty array rather than
            // null.
            List<Struct_WMI>[] szRet = new List<Struct_WMI>[0];

            try
            {
                ManagementObjectSearcher szValue = null;
                int count = 0;

                if (String.IsNullOrEmpty(Filter))
                    szValue = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);
                else
                    szValue = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName + " WHERE " + Filter);

                // The first Get() runs the query to size the array with one slot per instance. The
                // loop runs the query again to fill one list of properties per slot, in
                // enumeration order.
                szRet = new List<Struct_WMI>[szValue.Get().Count];
                foreach (ManagementObject queryObj in szValue.Get())
                {
                    szRet[count] = new List<Struct_WMI>();
                    foreach (PropertyData pData in queryObj.Properties)
                    {
                        Struct_WMI rWMI = new Struct_WMI();
                        rWMI.Name = pData.Name;
                        if (pData.Value == null)
                            rWMI.Value = "";
                        else
                            rWMI.Value = pData.Value;

                        szRet[count].Add(rWMI);
                    }
                    count++;
                }
            }
            catch { }

            return (szRet);
        }

        internal static string[] GetWMIValue(string ClassName, string KeyName)
        {
            int count = 0;
            // A failure before the query runs leaves the one-element array {""}. After sizing, an
            // exception such as ToString on a null property leaves the remaining slots null.
            string[] szRet = new string[1];
            szRet[0] = "";
            try
            {
                ManagementObjectSearcher szValue = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);
                szRet = new string[szValue.Get().Count];
                foreach (ManagementObject queryObj in szValue.Get())
                {
                    szRet[count] = queryObj[KeyName].ToString();
                    count++;
                }
            }
            catch { }
            return (szRet);
        }

        /// <summary>
        /// Scans the instances in turn and returns Search_KeyName's text from the first one whose
        /// Match_KeyName text equals Match_KeyValue exactly (case-sensitive) and whose searched
        /// property is not null. A match with a null searched property keeps the scan going. Gives
        /// "" when nothing matches or on error.
        /// </summary>
        internal static string GetSearchWMIValue(string ClassName, string Match_KeyName, string Match_KeyValue, string Search_KeyName)
        {
            try
            {
                ManagementObjectSearcher szValue = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);
                foreach (ManagementObject queryObj in szValue.Get())
                {
                    if (Match_KeyValue.Equals(queryObj[Match_KeyName].ToString()))
                    {
                        if (queryObj[Search_KeyName] != null)
                        {
                            return (queryObj[Search_KeyName].ToString());
                        }
                    }
                }
            }
            catch { }
            return "";
        }

        internal static string GetOwner(string ClassName, string Filter)
        {
            try
            {
                ManagementObjectSearcher managementobject = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName + " WHERE " + Filter);
                if (managementobject != null)
                {
                    ManagementObject managementobject1 = managementobject.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (managementobject1 != null)
                    {
                        // InvokeMethod writes the method's output parameters into this array, so
                        // it needs one slot per output.
                        object[] param = new string[2];
                        int relnum = Convert.ToInt32(managementobject1.InvokeMethod("GetOwner", param));
                        if (relnum == 0)
                            return string.Join(@"\", param.Reverse().ToArray());
                    }
                }

            }
            catch { }
            return "";
        }
    }
}
