/*
 * Finds installed Windows Installer products with one fixed product code through WMI and
 * uninstalls each match, printing its name and the Uninstall result.
 */
namespace PerUserMigration
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Management.ManagementObjectSearcher searcher =
                new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Product WHERE IdentifyingNumber='{7F27DDAC-8434-4477-A186-C1F110156D2F}'");

            // When no product matches, the loop body never runs and nothing is printed.
            foreach (System.Management.ManagementObject currentObject in searcher.Get())
            {
                string productName = string.Empty;
                // If reading Name throws, the name stays empty and the uninstall still goes ahead.
                try
                {
                    productName = currentObject["Name"].ToString();
                }
                catch { }

                System.Console.WriteLine(string.Format("Uninstalling '{0}'", productName));
                // Uninstall returns a Windows Installer status code, where 0 means success.
                int returnValue = System.Convert.ToInt32(currentObject.InvokeMethod("Uninstall", null));
                System.Console.WriteLine(string.Format("Uninstall result: {0}", returnValue));
            }
        }
    }
}
