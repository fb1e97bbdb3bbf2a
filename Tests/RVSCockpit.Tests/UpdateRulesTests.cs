using RVSCockpit.DAL.Services;
using RVSCockpit.Models.RVS15Version;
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
            Assert.Equal(expected, RuleEngine(false, false, versionCsv, completeExtract));
        }

        [Fact]
        public void InstalledDatabaseIsCheckedOnlyWithItsVersionFile()
        {
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.DontCheckForUpdate, RuleEngine(true, false, false, false));
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.CheckForUpdate, RuleEngine(true, true, true, false));
        }
    }
}
