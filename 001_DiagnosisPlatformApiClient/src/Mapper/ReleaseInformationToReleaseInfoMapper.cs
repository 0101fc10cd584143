/*
 * Splits a release display name at slashes into a ReleaseInfo built from the first two parts.
 */
using System;
using DiagnosisPlatformApiClient.dtos.Outbound;

namespace DiagnosisPlatformApiClient.Mapper
{
    public class ReleaseInformationToReleaseInfoMapper
    {
        public ReleaseInfo FromDto(string? releaseDisplayname)
        {
            var releaseDisplayNameParts = releaseDisplayname?.Split("/");
            // Example: "A/B/C" gives ReleaseInfo("A","B") and drops C, while a null name or one
            // without a slash returns null.
            if (releaseDisplayNameParts!=null && releaseDisplayNameParts.Length > 1)
            {
                return new ReleaseInfo(releaseDisplayNameParts[0],releaseDisplayNameParts[1]);
            }
            return null;
        }
    }
}
