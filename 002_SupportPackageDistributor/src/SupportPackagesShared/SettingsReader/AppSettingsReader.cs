/*
 * Loads a required JSON file from the program's folder into a configuration and binds any named
 * section of it to a type.
 */
using Microsoft.Extensions.Configuration;

namespace SupportPackagesShared.SettingsReader;

/// <summary>
/// Reads a JSON settings file from the program's folder.
/// </summary>
public class AppSettingsReader
{
    public AppSettingsReader(string settingsFileName)
    {
        Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile(settingsFileName, optional: false)
            .Build();
    }

    public IConfiguration Configuration { get; }

    public T GetApplicationSettingsFromConfigFile<T>(string section)
    {
        // GetRequiredSection throws when the section is missing, so a misspelled section name
        // fails here instead of binding default values.
        return Configuration.GetRequiredSection(section).Get<T>()!;
    }
}
