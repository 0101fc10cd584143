using SupportToolSystemWrapper.Interfaces;

namespace SupportToolSystemWrapper;

/// <summary>
/// Hands each call on to System.IO.Path.
/// </summary>
public class PathWrap : IPath
{
    public string GetFileNameWithoutExtension(string path)
    {
        return Path.GetFileNameWithoutExtension(path);
    }
}
