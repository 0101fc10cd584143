/*
 * Exception whose message names the environment variable that could not be found.
 */
namespace SupportPackageDistributor.Configuration;

using System;

public class EnvironmentVariableMissingException : Exception
{
    public EnvironmentVariableMissingException(string variableName)
        : base($"Environment variable missing: {variableName}.")
    {
    }
}
