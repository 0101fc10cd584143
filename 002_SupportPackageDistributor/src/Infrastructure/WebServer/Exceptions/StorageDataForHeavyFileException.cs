/*
 * An exception that carries only a message and no inner exception.
 */
namespace SupportPackageDistributor.Infrastructure.WebServer.Exceptions;

public class StorageDataForHeavyFileException : Exception
{
    public StorageDataForHeavyFileException(string message) : base(message)
    {
    }
}
