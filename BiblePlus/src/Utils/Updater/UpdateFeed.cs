using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using core.pelmeTia;
using Newtonsoft.Json;

namespace BiblePlus.Utils.Updater
{
    public class UpdateFeed
    {
        private UpdateVersion[] _versions;

        public async Task<UpdateVersion> LoadUpdates()
        {
            const string location = "https://updates.example/pc/{0}/update.json";
#if DEBUG
            const string updateChannel = "debug";
#else
            const string updateChannel = "release";
#endif
            try
            {
                using (var client = new HttpClient())
                {
                    string json = await client.GetStringAsync(string.Format(location, updateChannel));
                    _versions = JsonConvert.DeserializeObject<UpdateVersion[]>(json);
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return (_versions != null) ? _versions.FirstOrDefault() : null;
        }
    }

    [DataContract]
    public class InstallerDetails
    {
        [DataMember]
        public Uri Uri { get; set; }

        [DataMember]
        public long Length { get; set; }
        
        [DataMember]
        public string Hash { get; set; }
    }

    [DataContract]
    [KnownType(typeof(InstallerDetails))]
    public class UpdateVersion
    {
        [DataMember]
        public string Title { get; set; }
        
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public InstallerDetails Installer { get; set; }
    }
}
