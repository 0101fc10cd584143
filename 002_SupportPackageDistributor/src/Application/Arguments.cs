/*
 * Dictionary of option names to string values; keys compare case-sensitively by default.
 */
using System.Collections.Generic;

namespace SupportPackageDistributor.Application;

public class Arguments: Dictionary<string, string>
{
    public Arguments()
    {
    }
}
