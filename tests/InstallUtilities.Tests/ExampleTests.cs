/*
 * Runs the example program through StandIn and checks what it prints and which registry values it
 * leaves behind. The first test seeds two network adapter keys, and only the first has the device
 * id that the tweak matches. It expects the tweak to drop gpioFunc0ActHi and add gpioLedCustom = 3
 * in that key and to leave the second key untouched. The second test expects the detection to
 * print False for another manufacturer string, or when the OEM information key is absent.
 */
using Xunit;

namespace Talvavan.InstallUtilities.Tests
{
    public class ExampleTests
    {
        const string OemInformation = "HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\OEMInformation";
        const string NetworkAdapters = "HKLM\\SYSTEM\\CurrentControlSet\\Control\\Class\\{4d36e972-e325-11ce-bfc1-08002be10318}\\";

        [Fact]
        public void JupiterTweakChangesOnlyItsOwnAdapterOnAsusHardware()
        {
            using (StandIn w = new StandIn())
            {
                w.Key(OemInformation, "Manufacturer", "ASUSTeK COMPUTER INC.");
                w.Key(NetworkAdapters + "0000", "MatchingDeviceId", "pci\\ven_168c&dev_0034&subsys_20031a56", "gpioFunc0ActHi", "1");
                w.Key(NetworkAdapters + "0001", "MatchingDeviceId", "pci\\ven_8086&dev_08b1", "gpioFunc0ActHi", "1");

                Assert.Equal(0, w.Run("CleanupUtilityExample.exe"));
                Assert.Contains("ASUS hardware: True", w.Output);
                var jupiter = w.Values(NetworkAdapters + "0000");
                Assert.False(jupiter.ContainsKey("gpioFunc0ActHi"));
                Assert.Equal("3", jupiter["gpioLedCustom"]);
                var other = w.Values(NetworkAdapters + "0001");
                // A count of 2 shows that nothing was added to this key: it still holds only the
                // two values seeded above.
                Assert.Equal(2, other.Count);
                Assert.Equal("1", other["gpioFunc0ActHi"]);
            }
        }

        [Theory]
        [InlineData("Dell Inc.")]
        [InlineData(null)]
        public void AnotherMakerOrNoOemInformationIsNotAsus(string manufacturer)
        {
            using (StandIn w = new StandIn())
            {
                if (manufacturer != null)
                    w.Key(OemInformation, "Manufacturer", manufacturer);

                Assert.Equal(0, w.Run("CleanupUtilityExample.exe"));
                Assert.Contains("ASUS hardware: False", w.Output);
            }
        }
    }
}
