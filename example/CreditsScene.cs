// Builds the "Credits" scene: the Credits object (Credits, FadeBetweenCredits, and the looped credits spline
// with MoveTrainAlongSpline) holding the train, the track along the spline ("Credits Curve"), the camera
// container with "Credits Camera Offset" and the camera's target, and "Credits Camera" (BlendCamera); the
// credit pages and the exit button on their own UI root. The Credits object is the track's start, heading
// along +x, where the locomotive waits: the level's final exit puts it where the level's train stands.
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    static class CreditsScene {
        public const string Name = "Credits";
        public const int Carriages = 3;
        public static readonly string[] Pages = { "Trains", "Made by a few people, with lots of track", "Thanks for playing" };

        public static void Build (Assets assets) {
            GameObject root = Kit.Node("Credits");
            root.Add<AudioSource>();
            FadeBetweenCredits fade = root.Add<FadeBetweenCredits>();
            Credits credits = root.Add<Credits>();
            credits.sounds = assets.sounds;
            credits.warpDuration = 1.5f;
            credits.warpInitialDelay = 0.5f;
            credits.warpDelayBetweenCarriages = 0.25f;
            credits.warpFinalPosition = new Vector3(0f, 0.2f, 0f);
            credits.warpInitialScale = Vector3.one;
            credits.warpIntermediateScale = new Vector3(0.5f, 0.5f, 3f);
            credits.warpFinalScale = new Vector3(0f, 0f, 6f);

            // A loop of four quarter circles, starting at the Credits object along +x and turning left.
            const float r = 12f, k = r * 0.5523f;
            MoveTrainAlongSpline move = root.Add<MoveTrainAlongSpline>();
            move.spline = Kit.Spline(root.Add<BezierSpline>(),
                new Vector3(0f, 0f, 0f), new Vector3(k, 0f, 0f), new Vector3(r, 0f, r - k), new Vector3(r, 0f, r),
                new Vector3(r, 0f, r + k), new Vector3(k, 0f, 2f * r), new Vector3(0f, 0f, 2f * r),
                new Vector3(-k, 0f, 2f * r), new Vector3(-r, 0f, r + k), new Vector3(-r, 0f, r),
                new Vector3(-r, 0f, r - k), new Vector3(-k, 0f, 0f), new Vector3(0f, 0f, 0f));
            move.sounds = assets.sounds;
            move.stepsPerSecond = 2f;
            move.state = TrainState.Stopped_2;
            move.cameraPositionHalfLength = 1f;

            Transform train = Kit.Node("Train", root.transform).transform;
            credits.locomotive = move.locomotive = Locomotive(train, assets);
            credits.carriages = new Carriage[Carriages];
            move.carriages = new Carriage[Carriages];
            for(int i = 0; i < Carriages; i++) {
                credits.carriages[i] = move.carriages[i] = Carriage(train, assets);
            }

            Transform curve = Kit.Node("Credits Curve", root.transform).transform;
            for(int i = 0; i < 75; i++) {
                Transform piece = Kit.Model(curve, "Curve " + i).transform;
                piece.position = move.spline.GetPoint(i / 75f);
                piece.rotation = Quaternion.LookRotation(move.spline.GetDirection(i / 75f), Vector3.up);
            }

            // The container runs along the track with the train; the camera's target sits behind and above
            // it, and "Credits Camera" blends to it from the camera it is given (from the level, if any).
            move.cameraContainer = Kit.Node("Credits Camera Container", root.transform).transform;
            Transform offset = Kit.Node("Credits Camera Offset", move.cameraContainer, new Vector3(0f, 0f, -10f)).transform;
            move.cameraTransform = Kit.Node("Credits Camera Target", offset, new Vector3(8f, 10f, 0f)).transform;
            GameObject camera = Kit.Node("Credits Camera", root.transform);
            camera.tag = "MainCamera";
            camera.Add<Camera>().orthographicSize = 6f;
            camera.Add<AudioListener>();
            BlendCamera blend = camera.Add<BlendCamera>();
            blend.to = move.cameraTransform;
            blend.sizeBlend = blend.positionBlend = blend.rotationBlend = 1f;

            RectTransform ui = Kit.Ui("Credits UI", null, Kit.FullScreen);
            credits.buttons = Kit.Group("Buttons", ui, Kit.FullScreen);
            credits.exit = Kit.Button("Exit", credits.buttons.transform, Kit.Rect(20f, Screen.height - 100f, 80f, 80f));
            credits.text = Kit.Group("Text", ui, Kit.FullScreen);
            fade.credits = new CanvasGroup[Pages.Length];
            for(int i = 0; i < Pages.Length; i++) {
                fade.credits[i] = Kit.Group("Page " + (i + 1), credits.text.transform, Kit.Rect(240f, 500f, 800f, 160f));
                Kit.Text("Credit", fade.credits[i].transform, Kit.Rect(240f, 500f, 800f, 160f), Pages[i]);
            }
            fade.initialDelay = 3f;
            fade.fadeDuration = 1f;
            fade.displayDuration = 6f;
        }

        static Locomotive Locomotive (Transform parent, Assets assets) {
            Locomotive locomotive = Kit.Node("Locomotive", parent).Add<Locomotive>();
            locomotive.sounds = assets.sounds;
            Kit.Model(locomotive.transform);
            Kit.Driver(locomotive);
            return locomotive;
        }

        static Carriage Carriage (Transform parent, Assets assets) {
            Carriage carriage = Kit.Node("Carriage", parent).Add<Carriage>();
            carriage.sounds = assets.sounds;
            Kit.Model(carriage.transform);
            Kit.Slime(carriage);
            return carriage;
        }
    }
}
