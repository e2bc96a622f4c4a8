/*
 * Checks WMI_Converter.Convert on a small settings table and a set of raw properties. Keys found
 * in the settings come out in the Known group under their friendly names, in the order of the
 * settings. Any other key follows in the Unknown group under its raw name.
 */
using IxneLio.Model;
using System.Collections.Generic;
using Xunit;

namespace IxneLio.Tests
{
    public class WMI_ConverterTests
    {
        [Fact]
        public void Convert_ListsKnownValuesUnderTheirFriendlyKeyAndTheRestAsUnknown()
        {
            var settings = new Dictionary<string, WMI_Converter>
            {
                { "Availability", new WMI_Converter { FriendlyKey = "Verfügbarkeit", FriendlyValueParams = new Dictionary<object, object> { { (ushort)3, "Läuft" } } } },
                { "Status", new WMI_Converter { FriendlyKey = "Zustand", FriendlyValueParams = new Dictionary<object, object> { { 1, "OK" } } } },
                { "Name", new WMI_Converter { FriendlyKey = "Bezeichnung" } },
            };
            var values = new Dictionary<string, object>
            {
                { "Name", "Intel(R) UHD Graphics 630" },
                { "Status", (ushort)1 },
                { "Availability", (ushort)3 },
                { "DeviceID", "VideoController1" },
            };

            var rows = WMI_Converter.Convert(settings, values);

            // Known rows follow the settings order (Availability, Status, Name), not the order of
            // values, and unknown rows come last.
            Assert.Collection(rows,
                x => Assert.Equal(("Known", "Verfügbarkeit", (object)"Läuft"), (x.Group, x.Key, x.Value)),
                x => Assert.Equal(("Known", "Zustand", (object)(ushort)1), (x.Group, x.Key, x.Value)),
                x => Assert.Equal(("Known", "Bezeichnung", (object)"Intel(R) UHD Graphics 630"), (x.Group, x.Key, x.Value)),
                x => Assert.Equal(("Unknown", "DeviceID", (object)"VideoController1"), (x.Group, x.Key, x.Value)));
        }
    }
}
