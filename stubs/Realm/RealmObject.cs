// Stand-in for Realm (not served here): the base class of the stored models.
namespace Realms
{
    /// <summary>
    /// Base of every stored model. The store keeps the very instances it is given, so they stay live.
    /// </summary>
    public abstract class RealmObject
    {
    }
}
