// Stand-in for WMI (System.Management, the Win32_Product class of Windows Installer), which is a
// Windows host; Mono's System.Management throws NotImplementedException. Only the members
// PerUserMigration calls. The installed products are kept in a small text file named by the
// environment variable WMI_PRODUCTS_FILE, one product a line: "<IdentifyingNumber><TAB><Name>".
// No file means no products installed. Uninstall removes the product's line.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        static readonly Regex Query = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+Win32_Product(\s+WHERE\s+IdentifyingNumber\s*=\s*'(?<id>[^']*)')?\s*$",
            RegexOptions.IgnoreCase);

        readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Query.Match(queryString);
            // Real WMI runs any WQL query; this searcher accepts only the form in Query and throws
            // NotSupportedException for anything else.
            if (!match.Success)
                throw new NotSupportedException("The WMI stand-in answers only Win32_Product by IdentifyingNumber: " + queryString);
            Group id = match.Groups["id"];
            return new ManagementObjectCollection(ProductList.Read()
                .Where(p => !id.Success || string.Equals(p.Key, id.Value, StringComparison.OrdinalIgnoreCase))
                .Select(p => new ManagementObject(p.Key, p.Value)).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        readonly string identifyingNumber;
        readonly string name;

        internal ManagementObject(string identifyingNumber, string name)
        {
            this.identifyingNumber = identifyingNumber;
            this.name = name;
        }

        public object this[string propertyName]
        {
            get
            {
                switch (propertyName)
                {
                    case "IdentifyingNumber": return identifyingNumber;
                    case "Name": return name;
                    // For a property the class lacks, the real indexer throws ManagementException;
                    // here any property but these two throws NotSupportedException.
                    default: throw new NotSupportedException("Win32_Product property not kept by the WMI stand-in: " + propertyName);
                }
            }
        }

        // Win32_Product.Uninstall returns a Windows Installer code: 0 done, 1605 unknown product.
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Uninstall")
                throw new NotSupportedException("Win32_Product method not kept by the WMI stand-in: " + methodName);
            return ProductList.Remove(identifyingNumber) ? 0u : 1605u;
        }
    }

    static class ProductList
    {
        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("WMI_PRODUCTS_FILE"); }
        }

        static IEnumerable<string> Lines()
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new string[0];
            return File.ReadAllLines(path).Where(line => line.Trim().Length > 0);
        }

        static KeyValuePair<string, string> Parse(string line)
        {
            int tab = line.IndexOf('\t');
            return tab < 0
                ? new KeyValuePair<string, string>(line.Trim(), string.Empty)
                : new KeyValuePair<string, string>(line.Substring(0, tab).Trim(), line.Substring(tab + 1).Trim());
        }

        internal static List<KeyValuePair<string, string>> Read()
        {
            return Lines().Select(Parse).ToList();
        }

        internal static bool Remove(string identifyingNumber)
        {
            List<string> lines = Lines().ToList();
            List<string> kept = lines
                .Where(line => !string.Equals(Parse(line).Key, identifyingNumber, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (kept.Count == lines.Count)
                return false;
            File.WriteAllLines(FilePath, kept);
            return true;
        }
    }
}
