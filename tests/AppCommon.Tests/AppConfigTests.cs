/*
 * Tests config persistence through BaseAppConfig: SampleConfig, holding a workspace and a
 * three-item input history, is saved and loaded again. BrokenConfig throws while being serialized,
 * which interrupts an atomic save over an earlier good file. The test then checks that the old
 * file still reads and that no other file is left beside it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common.Tests
{
    [DataContract]
    public class SampleConfig : BaseAppConfig<SampleConfig>
    {
        [DataMember(Name = "workspace")]
        public string Workspace { get; set; }

        [DataMember(Name = "history")]
        public InputHistory History { get; set; } = new InputHistory(3);
    }

    [DataContract]
    public class BrokenConfig
    {
        [DataMember(Name = "workspace")]
        public string Workspace { get => throw new IOException("disk went away"); set { } }
    }

    public class AppConfigTests
    {
        [Fact]
        public void ConfigSavesAndLoads()
        {
            using var temp = new TempFolder();
            var config = SampleConfig.Load(temp.Path, "tool.json");
            Assert.Null(config.Workspace);
            config.Workspace = "/data/ws";
            config.History.Register("a");
            config.History.Register("b");
            config.Save();

            var loaded = SampleConfig.Load(temp.Path, "tool.json");

            // Load puts the file in a .config folder under the base path it is given.
            Assert.Equal(Path.Combine(temp.Path, ".config", "tool.json"), loaded.FilePath);
            Assert.Equal("/data/ws", loaded.Workspace);
            // The most recent entry comes first: b was registered after a.
            Assert.Equal(new[] { "b", "a" }, loaded.History.Items);
        }

        [Fact]
        public void InterruptedAtomicSaveLeavesOldFileReadable()
        {
            using var temp = new TempFolder();
            var config = SampleConfig.Load(temp.Path, "tool.json");
            config.Workspace = "/data/old";
            config.Save();

            Assert.ThrowsAny<Exception>(() => AtomicJsonSerializer.Serialize(new BrokenConfig(), config.FilePath));

            Assert.Equal("/data/old", JsonSerializer.Deserialize<SampleConfig>(config.FilePath).Workspace);
            // The folder holds just the config file, so the failed save left no temporary file
            // behind.
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(config.FilePath)));
        }
    }
}
