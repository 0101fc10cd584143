namespace SupportPackageDistributor.Infrastructure.WebServer.Exceptions;

/// <summary>
/// Wraps any failure of a support package upload; the cause is the inner exception.
/// </summary>
public class UploadHeavyFileException : Exception
{
    public UploadHeavyFileException(string message, Exception inner) : base(message, inner)
    {
    }
}
