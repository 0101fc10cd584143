/*
 * Maps a status string to a nullable flag: null stays null, and only an exact, case-sensitive "Ok"
 * gives true.
 */
namespace DiagnosisPlatformApiClient.Mapper
{
    public class ReleaseInformationToXdStartKeyValidityMapper
    {
        public bool? FromDto(string? status)
        {
            if (status == null)
            {
                return null;
            }

            return status.Equals("Ok");
        }
    }
}
