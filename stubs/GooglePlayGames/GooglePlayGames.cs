// Stand-in for the Google Play Games plug-in: the two types that the vendored interfaces in src/GooglePlayGames
// name, with no members, as no file calls any. PlayGamesPlatform.cs beside this file holds the rest.
namespace GooglePlayGames.BasicApi.Nearby {
    public struct EndpointDetails {}
}

namespace GooglePlayGames.BasicApi.SavedGame {
    public struct SavedGameMetadataUpdate {}
}
