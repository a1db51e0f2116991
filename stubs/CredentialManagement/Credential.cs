// Stand-in for the CredentialManagement package (a wrapper over the Windows credential store).
// Credentials are kept in one file per user, under the local application data folder, one line
// per target: target, user name and password, each base64-encoded. Nothing is encrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public enum CredentialType
    {
        Generic = 1
    }

    public class Credential
    {
        private static readonly object FileLock = new object();

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; }
        public CredentialType Type { get; set; }

        private static string StorePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "CredentialManagement", "credentials.txt");
            }
        }

        /// <summary>
        /// Fills Username and Password from the stored credential for Target; false when there is none.
        /// </summary>
        public bool Load()
        {
            lock (FileLock)
            {
                string[] entry;
                if (!ReadAll().TryGetValue(Target, out entry))
                {
                    return false;
                }
                Username = entry[0];
                Password = entry[1];
                return true;
            }
        }

        public bool Save()
        {
            lock (FileLock)
            {
                var all = ReadAll();
                all[Target] = new[] { Username ?? "", Password ?? "" };
                WriteAll(all);
                return true;
            }
        }

        /// <summary>
        /// Removes the stored credential for Target; false when there was none.
        /// </summary>
        public bool Delete()
        {
            lock (FileLock)
            {
                var all = ReadAll();
                if (!all.Remove(Target))
                {
                    return false;
                }
                WriteAll(all);
                return true;
            }
        }

        private static Dictionary<string, string[]> ReadAll()
        {
            var all = new Dictionary<string, string[]>();
            if (!File.Exists(StorePath))
            {
                return all;
            }
            foreach (var line in File.ReadAllLines(StorePath))
            {
                var fields = line.Split('\t').Select(Decode).ToArray();
                if (fields.Length == 3)
                {
                    all[fields[0]] = new[] { fields[1], fields[2] };
                }
            }
            return all;
        }

        private static void WriteAll(Dictionary<string, string[]> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllLines(StorePath,
                all.Select(kv => Encode(kv.Key) + "\t" + Encode(kv.Value[0]) + "\t" + Encode(kv.Value[1])));
        }

        private static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        private static string Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
