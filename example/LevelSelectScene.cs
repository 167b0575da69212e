// Builds the "Level Select" scene.
namespace Example {
    static class LevelSelectScene {
        public const string Name = "Level Select";

        public static void Build (Assets assets) {
        }
    }
}
