/*
 * Builds a string of the requested length from uppercase letters and digits, drawing each
 * character with the cryptographic RandomNumberGenerator; a length of 0 gives an empty string.
 */
using System.Security.Cryptography;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;

public static class AlphaNumericNumberGenerator
{
    public static string RandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        return new string(Enumerable.Repeat(chars, length)
            .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
    }
}
