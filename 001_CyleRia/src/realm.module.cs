/*
 * Registers the Realm database model classes as the default schema types, and records version
 * strings as constants.
 */
using Realms;
using Realms.Weaving;
using Realms.Schema;

#pragma warning disable 0219, 0162

/// <summary>
/// Initialize adds ten model types to the default schema in one call, so a persisted class left off
/// this list is not part of that schema.
/// </summary>
internal class RealmModuleInitializer
{
    public static void Initialize()
    {
        RealmSchema.AddDefaultTypes(new[]{typeof(CyleRia.Models.Database.ClassCategoryDbModel), typeof(CyleRia.Models.Database.ClassDbModel), typeof(CyleRia.Models.Database.DownloadsFilterOptionItemDbModel), typeof(CyleRia.Models.Database.DownloadsFilterParametersDbModel), typeof(CyleRia.Models.Database.FavoritesFilterOptionItemDbModel), typeof(CyleRia.Models.Database.FileDbModel), typeof(CyleRia.Models.Database.FilterOptionItemDbModel), typeof(CyleRia.Models.Database.FilterParametersDbModel), typeof(CyleRia.Models.Database.SortOptionDbModel), typeof(CyleRia.Models.Database.UserPurchaseDbModel)});
    }
}

/// <summary>
/// Holds the version strings as compile-time constants.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "3.0.3.0";
    internal const string RealmWeaver = "3.2.0.0";
}
