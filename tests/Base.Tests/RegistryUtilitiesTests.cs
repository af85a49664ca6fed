/*
 * Exercises RegistryUtilities against a fresh random key under the current user's
 * Software\Milaren\Base.Tests. It writes a string and an integer, reads both back and overwrites
 * the integer. It then deletes the value and the whole key in all views and confirms that nothing
 * can be read afterwards. The error handler collects messages so the test can count reported
 * failures.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Milaren.Utilities.Util;
using Xunit;

namespace Base.Tests
{
    public class RegistryUtilitiesTests
    {
        [Fact]
        public void SetsGetsAndDeletesValuesOnTheRegistry()
        {
            var location = @"Software\Milaren\Base.Tests\" + Guid.NewGuid().ToString("N");
            var errors = new List<string>();
            var registry = new RegistryUtilities(RegistryHive.CurrentUser, null, (ex, message) => errors.Add(message));

            Assert.True(registry.SetValue(location, "Track", "beta"));
            Assert.True(registry.SetValue(location, "EnableDebugLogging", 1));
            Assert.True(registry.GetValue(location, "Track", out string track));
            Assert.Equal("beta", track);
            Assert.True(registry.GetValue(location, "EnableDebugLogging", out int enabled));
            Assert.Equal(1, enabled);
            Assert.True(registry.SetValue(location, "EnableDebugLogging", 0));
            Assert.True(registry.GetValue(location, "EnableDebugLogging", out enabled));
            Assert.Equal(0, enabled);

            // A text value is no number: not found, and the handler hears of it.
            Assert.False(registry.GetValue(location, "Track", out int _));
            // One message in total, which also shows that none of the earlier successful calls
            // reported anything.
            Assert.Single(errors);

            Assert.True(registry.DeleteValueInAllViews(location, "Track"));
            Assert.False(registry.GetValue(location, "Track", out track));
            Assert.True(registry.DeleteKeyInAllViews(location));
            Assert.False(registry.CheckIfKeyExistsInAnyView(location));
            // Reading from the deleted key returns false rather than throwing.
            Assert.False(registry.GetValue(location, "EnableDebugLogging", out enabled));
        }
    }
}
