/*
 * Checks PelvivioConfigManager: when the file is missing it writes the given defaults and returns
 * them, and values saved later are what a new manager reads from the same file.
 */
using System.IO;
using GalriRex;
using Xunit;

namespace GalriDex.Tests
{
    public class ConfigTests
    {
        public class Settings
        {
            public string Server = "127.0.0.1";
            public int Port = 18080;
        }

        [Fact]
        public void DefaultsWrittenThenSavedDataRead()
        {
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file, so it is deleted to make the manager start with no
            // file.
            File.Delete(path);

            PelvivioConfigManager<Settings> config = new PelvivioConfigManager<Settings>(path, new Settings());
            Assert.True(File.Exists(path));
            Assert.Equal(18080, config.getData().Port);

            config.saveData(new Settings { Server = "10.0.0.1", Port = 1 });
            Settings read = new PelvivioConfigManager<Settings>(path, new Settings()).getData();
            Assert.Equal("10.0.0.1", read.Server);
            Assert.Equal(1, read.Port);
        }
    }
}
