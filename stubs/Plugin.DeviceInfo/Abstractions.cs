// Stand-in for Plugin.DeviceInfo (not served here): only the members CyleRia calls.
namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android,
        iOS
    }

    public enum Idiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop
    }
}
