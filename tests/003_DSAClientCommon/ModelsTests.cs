/*
 * Checks the DSAClientCommon models. ScanResults.FromJson and ClientSettings.FromJson map
 * camelCase JSON onto their properties, and InstallHistoryEntry formats a stored UTC time through
 * a given culture and clock function.
 */
using System;
using System.Globalization;
using DSAClientCommon.Models;
using DSAClientCommon.Models.Enums;
using Xunit;

namespace DSAClientCommon.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void ScanResultsFromJsonReadsCamelCaseReply()
        {
            // Keys are camelCase while the properties are PascalCase, so the reader must match
            // names across that difference. Categories is an object keyed by category name.
            const string json = "{\"fromCache\":true,\"manufacturerName\":\"Contoso\"," +
                "\"availableUpdates\":[{\"id\":7,\"name\":\"Graphics Driver\",\"version\":\"31.0.1\",\"fileSize\":1024}]," +
                "\"devicesAndDrivers\":{\"categories\":{\"Graphics\":{}}}}";

            ScanResults results = ScanResults.FromJson(json);

            Assert.True(results.FromCache);
            Assert.Equal("Contoso", results.ManufacturerName);
            AvailableUpdate update = Assert.Single(results.AvailableUpdates);
            Assert.Equal(7, update.Id);
            Assert.Equal("31.0.1", update.Version);
            Assert.Equal(1024, update.FileSize);
            Assert.True(results.DevicesAndDrivers.Categories.ContainsKey("Graphics"));
            // A null input gives null rather than an exception.
            Assert.Null(ScanResults.FromJson(null));
        }

        [Fact]
        public void ClientSettingsFromJsonReadsListOfSettings()
        {
            // The reply is a bare JSON array, which ClientSettings exposes as its Settings list.
            const string json = "[{\"name\":\"BetaOptIn\",\"value\":\"true\",\"values\":[{\"name\":\"a\",\"value\":\"1\"}]}]";

            ClientSettings settings = ClientSettings.FromJson(json);

            ClientSetting setting = Assert.Single(settings.Settings);
            Assert.Equal("BetaOptIn", setting.Name);
            Assert.Equal("true", setting.Value);
            Assert.Equal("1", Assert.Single(setting.Values).Value);
        }

        [Fact]
        public void InstallHistoryTimestampIsLocalizedPerLanguage()
        {
            var entry = new PersistentInstallHistoryEntry { Timestamp = new DateTime(2024, 3, 5, 14, 7, 0, DateTimeKind.Utc) };
            // The clock function adds one hour in place of a time zone, so 14:07 UTC is expected
            // as 3:07 PM.
            Func<DateTime, DateTime> fixedClock = utc => utc.AddHours(1);

            var english = new InstallHistoryEntry(entry, UserLanguage.En, new CultureInfo("en-US"), fixedClock);
            var chinese = new InstallHistoryEntry(entry, UserLanguage.ZhCn, new CultureInfo("zh-CN"), fixedClock);

            // Replace turns a narrow no-break space, which some culture data put before PM, into a
            // plain space.
            Assert.Equal("3/5/2024 3:07 PM", english.Timestamp.Replace('\u202f', ' '));
            // The Chinese form keeps a fixed year/month/day part, but builds the AM/PM and h:mm
            // part from zh-CN culture data so the designator is not hardcoded.
            Assert.Equal("2024/03/05 " + new DateTime(2024, 3, 5, 15, 7, 0).ToString("tt h:mm", new CultureInfo("zh-CN")), chinese.Timestamp);
        }
    }
}
