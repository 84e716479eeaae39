/*
 * Tests the data contract JSON serializer and the NLog logger. The serializer test uses a small
 * shape graph whose abstract base keeps its name in a private field. It writes the graph to a temp
 * file, checks the member name in the text, reads the file back, and confirms that the subclass,
 * the values and the deserialization callback come through. Each test deletes what it created in a
 * finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Tests
{
    /// <summary>
    /// KnownType declares Circle as a type that may appear where Shape is declared, which lets
    /// Drawing's list of Shape hold a Circle.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Circle))]
    public abstract class Shape
    {
        /// <summary>
        /// The private field is stored under the name "Name", which the test looks for in the file
        /// text.
        /// </summary>
        [DataMember(Name = "Name")]
        private string _name;

        public string Name { get => _name; set => _name = value; }

        public bool Restored { get; private set; }

        /// <summary>
        /// Runs after a Shape is read back, so Restored is true only on objects created by
        /// deserialization.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => Restored = true;
    }

    [DataContract]
    public class Circle : Shape
    {
        [DataMember]
        public double Radius { get; set; }
    }

    [DataContract]
    public class Drawing
    {
        [DataMember(Name = "Shapes")]
        private List<Shape> _shapes = new List<Shape>();

        public List<Shape> Shapes => _shapes;
    }

    public class FoundationTests
    {
        [Fact]
        public void KnownTypeGraphWithPrivateMembersRoundTripsThroughAFile()
        {
            var drawing = new Drawing();
            drawing.Shapes.Add(new Circle { Name = "c1", Radius = 2.5 });
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
            try
            {
                JsonSerializer.Serialize(drawing, path);
                Assert.Contains("\"Name\":\"c1\"", File.ReadAllText(path));
                var read = JsonSerializer.Deserialize<Drawing>(path);
                var circle = Assert.IsType<Circle>(Assert.Single(read.Shapes));
                Assert.Equal(("c1", 2.5, true), (circle.Name, circle.Radius, circle.Restored));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NLogLoggerWritesEntriesIntoItsDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ILogger logger = new NLogLogger(null, directory);
                logger.Error("disk is full", new IOException("no space"));
                logger.Information("started");
                // All files in the folder are joined, so the test doesn't depend on the log file's
                // name.
                string text = string.Join("\n", Directory.GetFiles(directory).Select(File.ReadAllText));
                // The expected entry is the level, then the message, then the exception's type and
                // message.
                Assert.Contains("ERROR disk is full System.IO.IOException: no space", text);
                Assert.Contains("INFO started", text);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
