/*
 * Compares a dotted version string with the entry assembly's product version, and reports that
 * product version as text.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
    /// <summary>
    /// Helper class to get the application version and determine whether a version is newer than the current version.
    /// </summary>
    public class VersionHelper
    {
        [Pure]
        public static bool IsNewerThanCurrent([NotNull] string newVersion)
        {
            // Empty and whitespace strings are rejected as well as null, all with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(newVersion))
                throw new ArgumentNullException("newVersion");

            int MajorHighPartNew = 0;
            int MinorPartNew = 0;
            int BuildPartNew = 0;

            string[] parts = newVersion.Split('.');

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                int number;

                // Parts that are not numbers keep their 0, and parts after the third are ignored.
                // For example, "2.x.5.9" yields 2, 0, 5.
                if (int.TryParse(part, out number))
                {
                    switch (i)
                    {
                        case 0:
                            MajorHighPartNew = number;
                            break;

                        case 1:
                            MinorPartNew = number;
                            break;

                        case 2:
                            BuildPartNew = number;
                            break;
                    }
                }
            }

            var fileVer = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // Major, then minor, then build are compared in order, and revision is never checked.
            // With a current version of 3.4.1, "3.5" returns true and "3.4.1" returns false.
            if (MajorHighPartNew > fileVer.ProductMajorPart) 
                return true;

            if (MajorHighPartNew == fileVer.ProductMajorPart && MinorPartNew > fileVer.ProductMinorPart)
                return true;

            if (MajorHighPartNew == fileVer.ProductMajorPart && MinorPartNew == fileVer.ProductMinorPart && BuildPartNew > fileVer.ProductBuildPart)
                return true;

            return false;
        }

        [Pure]
        public static string GetCurrentVersion()
        { 
            var fileVer = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            // Returns the ProductVersion text as stored in the file, not one rebuilt from the
            // numeric parts used above.
            return fileVer.ProductVersion;
        }
    }
}
