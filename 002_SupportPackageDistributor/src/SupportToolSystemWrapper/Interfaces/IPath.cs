/*
 * Wraps the lookup of a file name without its extension, which PathWrap implements.
 */
namespace SupportToolSystemWrapper.Interfaces;

public interface IPath
{
    string GetFileNameWithoutExtension(string path);
}
