/*
 * Extension that returns the named setting's value directly, discarding ReadString's HRESULT.
 */
namespace Ellevia
{
    public static class PluginSettingsUtils
    {
        public static string ReadString(this IPluginSettings settings, string name)
        {
            string value;
            settings.ReadString(name, out value);
            return value;
        }
    }
}
