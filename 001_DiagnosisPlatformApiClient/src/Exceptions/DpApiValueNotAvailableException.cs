/*
 * Exception thrown when a DpApi query yields no usable value. Each constructor builds its message
 * from the version path and the method name, and two of them also add a key. The last constructor
 * also keeps the underlying exception as the inner exception.
 */
using System;
using DiagnosisPlatformApiClient.Internal;

namespace DiagnosisPlatformApiClient.Exceptions;

public class DpApiValueNotAvailableException : Exception
{
    public DpApiValueNotAvailableException(ApiVersion apiVersion, ApiMethod method) : base(
        $"DpApi returned nothing for version {apiVersion.Path} method {method.Method}.")
    {
    }

    public DpApiValueNotAvailableException(ApiVersion apiVersion, ApiMethod method,string key) : base(
        $"DpApi returned nothing for version {apiVersion.Path} method {method.Method} key {key}.")
    {
    }

    /// <summary>
    /// Only this overload keeps the cause; the other two constructors leave InnerException null.
    /// </summary>
    public DpApiValueNotAvailableException(ApiVersion apiVersion, ApiMethod method,string key, Exception inner) : base(
        $"DpApi returned nothing for version {apiVersion.Path} method {method.Method} key {key}.",inner)
    {
    }
}
