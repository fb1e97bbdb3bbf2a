/*
 * Checks that a reych refuses an answer token carrying a different reych guid, and that the
 * refusal adds nothing to its RVS instances.
 */
using LogServices;
using RVSCockpit.Models.ReychsDescriptor;
using RVSCockpit.Models.ReychsStammdaten;
using System;
using Xunit;

namespace RVSCockpit.Tests
{
    public class ReychBindingTests
    {
        /// <summary>
        /// The token's reych name and number match the tested reych, and only the guids come from
        /// the caller.
        /// </summary>
        private static ResponseToken Answer(Guid reychsGuid, Guid instanceGuid) => new ResponseToken
        {
            Response = new ResponseData
            {
                InstanceGuid = instanceGuid,
                InstallationType = InstallationTypeEnum.SatRvs,
                SystemName = "PC2",
                Rittername = "Rt Aussen",
                ReychsToken = new ReychsToken { Data = new ReychsData { ReychsGuid = reychsGuid, ReychsName = "Testreych", Reychsnummer = 42 } },
            }
        };

        [Fact]
        public void AnswerForAnotherReychIsRefused()
        {
            var reych = new Reych(Guid.NewGuid(), 42, "Testreych", InstallationTypeEnum.ZentraleRVS, Guid.NewGuid(), "PC1", "Rt Zentrale");

            // The reych guid is fresh, so it cannot match the reych's own.
            Assert.False(reych.AddRVS(Answer(Guid.NewGuid(), Guid.NewGuid())));
            Assert.Empty(reych.RVSInstances);
        }
    }
}
