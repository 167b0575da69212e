// Builds the "Credits" scene.
namespace Example {
    static class CreditsScene {
        public const string Name = "Credits";

        public static void Build (Assets assets) {
        }
    }
}
