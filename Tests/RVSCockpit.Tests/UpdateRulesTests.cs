/*
 * Derives from DbUpdateInfoServices so that it can call RuleEngine directly and check which update
 * action each input combination gives. It also round-trips an RvsVersion through its CSV file and
 * an RvsUpdateInfo through XML.
 */
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.RVS15Version;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace RVSCockpit.Tests
{
    public class UpdateRulesTests : DbUpdateInfoServices
    {
        [Theory]
        [InlineData(false, false, DbUpdateInfo.DbUpdateActionEnum.CompleteUpdate)]
        [InlineData(false, true, DbUpdateInfo.DbUpdateActionEnum.DownloadFull)]
        public void MissingDatabaseAsksForADownload(bool versionCsv, bool completeExtract, DbUpdateInfo.DbUpdateActionEnum expected)
        {
            // With the first two arguments false, the fourth argument alone decides between
            // CompleteUpdate and DownloadFull.
            Assert.Equal(expected, RuleEngine(false, false, versionCsv, completeExtract));
        }

        [Fact]
        public void InstalledDatabaseIsCheckedOnlyWithItsVersionFile()
        {
            // With the first argument true and no version file, the result is not to check at all.
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.DontCheckForUpdate, RuleEngine(true, false, false, false));
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.CheckForUpdate, RuleEngine(true, true, true, false));
        }

        [Fact]
        public void VersionFileKeepsAnAfternoonUpdateTime()
        {
            var env = new TestEnvironment();
            var afternoon = new DateTime(2026, 12, 24, 15, 30, 45, 120);
            // The update date holds only the day, while the extract time carries hours down to
            // milliseconds.
            new RvsVersion(new Version(7, 3, 0)) { LastRvsUpdateDate = afternoon.Date, LastGesamtAuszug = afternoon }.SaveAsCsv(env.Registry.RVSPath);

            var read = RvsVersion.ReadFromCsv(env.Registry.RVSPath);

            Assert.Equal(afternoon, read.LastGesamtAuszug);
            // GetLastUpdate must return the full extract time, not the day-only update date.
            Assert.Equal(afternoon, read.GetLastUpdate());
        }

        [Fact]
        public void UpdateInfoWrittenUnderOneCultureIsAcceptedUnderAnother()
        {
            var env = new TestEnvironment();
            var file = Path.Combine(env.BasePath, "RvsUpdate.xml");
            // The thread's culture is restored in finally, so later tests on this thread keep it.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Writing under en-US and reading under de-DE, which format dates and numbers
                // differently, shows the XML does not depend on the current culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var version = new RvsVersion(new Version(7, 3, 0)) { LastRvsUpdateDate = new DateTime(2026, 12, 1), LastGesamtAuszug = new DateTime(2026, 12, 24, 15, 30, 0) };
                new RvsUpdateInfo(version) { CreatedTimeStamp = new DateTime(2026, 12, 24, 16, 0, 0) }.SaveAsXml(file);

                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var info = RvsUpdateInfo.Deserialize(File.ReadAllText(file));

                Assert.NotNull(info);
                // RvsDatenDbDate must equal the version's extract time, not its update date or the
                // creation time stamp.
                Assert.Equal(new DateTime(2026, 12, 24, 15, 30, 0), info.RvsDatenDbDate);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
