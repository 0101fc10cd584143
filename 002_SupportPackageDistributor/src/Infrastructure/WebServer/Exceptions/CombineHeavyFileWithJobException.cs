/*
 * An exception that carries only a message and no inner exception.
 */
namespace SupportPackageDistributor.Infrastructure.WebServer.Exceptions;

public class CombineHeavyFileWithJobException : Exception
{
    public CombineHeavyFileWithJobException(string message) : base(message)
    {
    }
}
