/*
 * Event arguments that carry a settable array of strings, whatever the type argument.
 */
using System;

namespace SupportPackageDistributor.Application;

public class GenericEventArgs<TEventDataType>: EventArgs
{
    public GenericEventArgs(string[] data)
    {
        Data = data;
    }

    public string[] Data { get; set; }
}
