/*
 * Checks two utilities: FastJsonConverter.Deserialize turning JSON with nested objects into one
 * flat lookup keyed by property name, and UpgradeState keeping its Version across a Save and a
 * later Load by a new instance.
 */
using System;
using System.IO;
using Milaren.Utilities.Serialization;
using Milaren.Utilities.Util;
using Xunit;

namespace Base.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void FastJsonConverterFlattensNestedObjectsThatShareAPropertyName()
        {
            // Both nested objects have "id" and "list". The assertions expect the later object, b,
            // to win, and its array ["x","y"] to come back as the string "x,y".
            var request = FastJsonConverter.Deserialize("{\"command\":\"signHash\",\"a\":{\"id\":\"1\",\"list\":[]},\"b\":{\"id\":\"2\",\"list\":[\"x\",\"y\"]}}");

            Assert.Equal("signHash", (string)request["command"]);
            Assert.Equal("2", (string)request["id"]);
            Assert.Equal("x,y", (string)request["list"]);
        }

        [Fact]
        public void UpgradeStateIsSavedAndLoadedOnTheFirstRun()
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "Base.Tests", Guid.NewGuid().ToString("N")));
            var state = new UpgradeState();
            state.Load();
            state.Version = "2.0.0.0";
            state.Save();
            var loaded = new UpgradeState();
            loaded.Load();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            Assert.Equal("2.0.0.0", loaded.Version);
        }
    }
}
