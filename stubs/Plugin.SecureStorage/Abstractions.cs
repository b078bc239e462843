// Stand-in for Plugin.SecureStorage (not served here): only the members CyleRia calls.
namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);

        void SetValue(string key, string value);
    }
}
