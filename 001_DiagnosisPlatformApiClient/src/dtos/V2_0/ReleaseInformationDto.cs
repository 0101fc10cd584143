/*
 * Release data read from JSON: two optional dates, the installed add-on numbers and the display
 * name that ReleaseInformationToReleaseInfoMapper splits.
 */
using System;

namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class ReleaseInformationDto
    {
        public DateTimeOffset? AddOnTopicalityDate { get; set; }
        public DateTimeOffset? InstallationDate { get; set; }
        public int[] InstalledAddons { get; set; }
        public string ReleaseDisplayname { get; set; }
    }
}
