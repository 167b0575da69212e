// Builds a level's scene from its short text grid in assets/levels/, as the level editor laid the pieces
// out: the level object (Game, Level, Build, Simulator, Squasher) with its board, the locked track, doors
// and train outside the board, the entry and exit curves, the camera, the level's UI and the island.
//
// A level file holds "key value" settings, a line "---", then the grid, one character a tile, rows from the
// top (tile y grows downwards, x to the right):
//   .  floor            #  obstacle          +  crossing          @  wormhole (in pairs)
//   p o g  passengers (purple, orange, green)   P O G  their homes   *  wildcard home
//   s  slimy passenger (green)   q  secret passenger (purple)   Q  secret home (purple)
//   E  the entry (the inner entry door, next to the board)   X  the exit   Y  a secondary exit
//   1 2 3  the final level's secret obstacles raised for each condition (outer four passengers, first
//          carriage slimed, other)
// The train waits outside the entry, behind its doors; each exit leads through its two doors to a curve.
// Settings: "carriages N"; "slant Left|Right"; "marker X,Y", the secret solution marker at a tile; and for
// the final level "outer X,Y X,Y X,Y X,Y", its outer four passengers, and "displays A:B A:B ...", one secret
// solution display a floating island, each showing level A's secret, or level B's after the two-monolith
// ending; "tutorial", the swipe tutorial of the first level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example {
    /// <summary>
    /// Turns a level's text file into a scene: the constructor splits it into settings and grid
    /// rows, and Build creates the level root with its components, then walks every tile to lay
    /// floor and pieces under one container at each tile's position. The walk also fills two lists
    /// that later steps read: the secret obstacles by condition and the exit curves, both used by
    /// Final. After the walk, Build adds the optional solution marker, the final level's setup, the
    /// camera, the UI, the optional tutorial, the island and the level pack. Final looks up
    /// passengers, the locomotive and carriages among the level's children, so it must run after
    /// the walk that creates them.
    /// </summary>
    class LevelScene {
        /// <summary>
        /// One value per key; a key given twice keeps its last value, and a bare key such as
        /// tutorial maps to an empty string.
        /// </summary>
        public readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// The grid rows from the top; rows may differ in length, and At treats anything past a
        /// row's end as empty.
        /// </summary>
        public readonly List<string> rows = new List<string>();
        /// <summary>
        /// The whole file with carriage returns removed, kept for the level's puzzleScript.
        /// </summary>
        readonly string text;
        readonly Assets assets;
        Level level;
        Transform container;

        public LevelScene (Assets assets, string file) {
            this.assets = assets;
            // Removing carriage returns lets a file saved with CRLF endings split into lines that
            // match "---" exactly.
            text = File.ReadAllText(file).Replace("\r", "");
            string[] lines = text.Split('\n');
            // Without a "---" line, IndexOf gives -1: Take(-1) yields no settings and Skip(0)
            // makes every non-empty line a grid row.
            int separator = Array.IndexOf(lines, "---");
            // Blank lines, and lines starting with // before the separator, are skipped.
            foreach(string line in lines.Take(separator).Where(l => l.Trim().Length > 0 && !l.StartsWith("//"))) {
                // Splits at the first space only, so "outer 1,2 3,4 5,6 7,8" gives the key outer
                // and the rest, trimmed, as its value.
                string[] parts = line.Split(new[] { ' ' }, 2);
                settings[parts[0]] = parts.Length > 1 ? parts[1].Trim() : "";
            }
            // Empty lines are dropped, so a blank line inside the grid is not a row and the rows
            // after it take smaller y values.
            rows.AddRange(lines.Skip(separator + 1).Where(l => l.Length > 0));
        }

        /// <summary>
        /// Returns a space for any tile outside the grid, including past the end of a short row, so
        /// neighbour lookups at the edges need no bounds checks and read as empty.
        /// </summary>
        public char At (Vector2i p) { return p.y >= 0 && p.y < rows.Count && p.x >= 0 && p.x < rows[p.y].Length ? rows[p.y][p.x] : ' '; }

        /// <summary>
        /// Yields tiles row by row from the top, each row only as far as its own length.
        /// </summary>
        public IEnumerable<Vector2i> Tiles () {
            for(int y = 0; y < rows.Count; y++) {
                for(int x = 0; x < rows[y].Length; x++) {
                    yield return new Vector2i(x, y);
                }
            }
        }

        /// <summary>
        /// Every character other than a space and the entry and exit letters stands on a floor
        /// tile, so obstacles, passengers, homes and any unknown character all get a floor under
        /// them.
        /// </summary>
        public static bool IsFloor (char c) { return c != ' ' && c != 'E' && c != 'X' && c != 'Y'; }

        /// <summary>
        /// A missing key gives the fallback; a present value that is not an integer makes int.Parse
        /// throw.
        /// </summary>
        int Setting (string key, int fallback) { return settings.TryGetValue(key, out string v) ? int.Parse(v) : fallback; }

        /// <summary>
        /// Indexed by the digit minus '1': '1' is for the outer four passengers, '2' for the first
        /// carriage slimed and '3' for the other case, the order Final reads them in.
        /// </summary>
        readonly List<SecretObstacle>[] obstacles = { new List<SecretObstacle>(), new List<SecretObstacle>(), new List<SecretObstacle>() };
        /// <summary>
        /// Filled by Exit in tile-walk order; Final uses the first one.
        /// </summary>
        readonly List<TrackCurve> exitCurves = new List<TrackCurve>();

        /// <summary>
        /// Each call makes a new level root and appends to the obstacle and exit curve lists, so
        /// one call per instance is expected.
        /// </summary>
        public void Build () {
            GameObject root = new GameObject("Level");
            root.Add<AudioSource>();
            level = root.Add<Level>();
            Build build = root.Add<Build>();
            Simulator simulator = root.Add<Simulator>();
            Squasher squasher = root.Add<Squasher>();
            Game game = root.Add<Game>();
            container = Kit.Node("Container", root.transform).transform;

            // These components all hold the same database and sound assets, so each reads the same
            // objects.
            level.levels = game.levels = simulator.levels = assets.levels;
            level.sounds = game.sounds = simulator.sounds = squasher.sounds = assets.sounds;
            level.lights = Kit.Material("lights");
            level.container = container;
            level.puzzleScript = text;
            // Slant defaults to Left; Enum.Parse is case-sensitive here and throws on a name that
            // is not a LevelSlant value.
            level.slant = settings.TryGetValue("slant", out string slant) ? (Level.LevelSlant) Enum.Parse(typeof(Level.LevelSlant), slant) : Level.LevelSlant.Left;
            // Each template is its own root node with a Track of its type and a blank model; the
            // builder is handed to Engine.BuildAsset as a lambda.
            level.partialTrack = Engine.BuildAsset(() => TrackTemplate("Partial Track", TrackType.Partial));
            level.straightTrack = Engine.BuildAsset(() => TrackTemplate("Straight Track", TrackType.Straight));
            level.curvedTrack = Engine.BuildAsset(() => TrackTemplate("Curved Track", TrackType.Curved));

            game.editCameraRotation = new Vector3(60f, 20f, 0f);
            game.playCameraRotation = new Vector3(50f, 20f, 0f);
            game.editMinimumOptimalScaleMultiplier = 1.2f;
            game.playMinimumOptimalScaleMultiplier = 1f;

            squasher.duration = 0.4f;
            squasher.maximumRaycastDistance = 1000f;
            squasher.scale = new Vector3(1.2f, 0.5f, 1.2f);

            // The indicator sits under the container alongside the board's pieces.
            build.activeTileIndicator = Kit.Node("Active Tile Indicator", container).gameObject;
            Kit.Model(build.activeTileIndicator.transform);
            MaintainPhysicalSize size = build.activeTileIndicator.Add<MaintainPhysicalSize>();
            size.minimumScale = 1f;
            size.maximumScale = 2f;
            size.widthInches = 0.75f;
            build.activeTileIndicatorMaterial = Kit.Material("active tile indicator");
            build.activeTileIndicatorHoverAlpha = 0.5f;
            build.activeTileIndicatorDownAlpha = 1f;
            build.activeTileIndicatorFadeDuration = 0.2f;
            build.pushUndoGroupIfIdleDelay = 1f;

            List<Vector2i> wormholes = new List<Vector2i>();
            // The floor goes down first, then the tile's piece at the same position; entry and
            // exit tiles get no floor.
            foreach(Vector2i p in Tiles()) {
                char c = At(p);
                if(IsFloor(c)) {
                    Floor(p);
                }
                switch(c) {
                    case '#': Piece<Obstacle>("Obstacle", p, Vector2i.up); break;
                    case '+': LockedTrack(p, Vector2i.up, TrackType.Crossing); break;
                    case '@': Wormhole(p); break;
                    case 'p': Passenger(p, PassengerColor.Purple); break;
                    case 'o': Passenger(p, PassengerColor.Orange); break;
                    case 'g': Passenger(p, PassengerColor.Green); break;
                    // A slimy passenger is always green and a secret one always purple; the flag
                    // is set on the passenger that Passenger returns.
                    case 's': Passenger(p, PassengerColor.Green).slimy = true; break;
                    case 'q': Passenger(p, PassengerColor.Purple).secret = true; break;
                    case 'P': Home(p, PassengerColor.Purple); break;
                    case 'O': Home(p, PassengerColor.Orange); break;
                    case 'G': Home(p, PassengerColor.Green); break;
                    case '*': Home(p, PassengerColor.Wildcard); break;
                    case 'Q': Home(p, PassengerColor.Purple).secret = true; break;
                    // The entry's inward direction points at its floor neighbour; the train has
                    // two carriages unless carriages is set.
                    case 'E': Entry(p, Inward(p), Setting("carriages", 2)); break;
                    // Exits lead outward, away from their floor neighbour.
                    case 'X': Exit(p, -Inward(p), DoorExitType.Primary); break;
                    case 'Y': Exit(p, -Inward(p), DoorExitType.Secondary); break;
                    // For '2', c - '1' is 1, so the obstacle goes to the first-carriage-slimed
                    // list.
                    case '1': case '2': case '3': obstacles[c - '1'].Add(SecretObstacle(p)); break;
                }
            }
            // The marker tile uses the same X,Y notation that Player.Tile parses for commands.
            if(settings.TryGetValue("marker", out string marker)) {
                Marker(root.transform, Player.Tile(marker));
            }
            // Only a level with outer is the final level; it must then also have displays and at
            // least one exit, or Final throws.
            if(settings.ContainsKey("outer")) {
                Final(root);
            }

            // Camera and Island size themselves from the rows, not from the pieces laid.
            Camera();
            Interface();
            if(settings.ContainsKey("tutorial")) {
                Tutorial(build, simulator);
            }
            Island();
            Kit.Node("Color Level Pack").Add<ColorLevelPack>().materials = new[] { Kit.Material("level pack") };
        }

        /// <summary>
        /// Takes the first of the four cardinal directions whose neighbour is floor; with none,
        /// First throws, and with several, the order of fourCardinals decides.
        /// </summary>
        Vector2i Inward (Vector2i p) { return Vector2i.fourCardinals.First(d => IsFloor(At(p + d))); }

        /// <summary>
        /// Unlike board pieces, a template has no parent and sits at the origin.
        /// </summary>
        Track TrackTemplate (string name, TrackType type) {
            GameObject go = Kit.Node(name);
            Track track = go.Add<Track>();
            track.type = type;
            track.sounds = assets.sounds;
            Kit.Model(go.transform);
            return track;
        }

        /// <summary>
        /// Each piece is a child of the container at its tile's position, facing direction; its
        /// model is added right after the component, and Passenger, Home and Curve later use the
        /// piece's child 0.
        /// </summary>
        T Piece<T> (string name, Vector2i position, Vector2i direction) where T : Piece {
            GameObject go = Kit.Node(name + " " + position, container, position.ToVector3());
            go.transform.localRotation = Quaternion.LookRotation(direction.ToVector3(), Vector3.up);
            T piece = go.Add<T>();
            piece.sounds = assets.sounds;
            Kit.Model(go.transform);
            return piece;
        }

        void Floor (Vector2i p) {
            GameObject go = Kit.Node("Floor " + p, container, p.ToVector3());
            go.Add<Floor>();
            // A box 0.2 high centred at -0.1 spans y -0.2 to 0, so its top lies flush with the
            // tile's origin, where pieces stand.
            BoxCollider collider = go.Add<BoxCollider>();
            collider.size = new Vector3(1f, 0.2f, 1f);
            collider.center = new Vector3(0f, -0.1f, 0f);
        }

        Track LockedTrack (Vector2i p, Vector2i direction, TrackType type) {
            // The name comes from the type, as in Crossing Track followed by the position.
            Track track = Piece<Track>(type + " Track", p, direction);
            track.type = type;
            return track;
        }

        void Wormhole (Vector2i p) {
            Wormhole wormhole = Piece<Wormhole>("Wormhole", p, Vector2i.up);
            // One child per direction, each at the wormhole's centre.
            wormhole.up = Kit.Node("Up", wormhole.transform).gameObject;
            wormhole.down = Kit.Node("Down", wormhole.transform).gameObject;
            wormhole.left = Kit.Node("Left", wormhole.transform).gameObject;
            wormhole.right = Kit.Node("Right", wormhole.transform).gameObject;
        }

        // The platform a passenger waits on, or a home stands on.
        void Platform (Vector2i p) {
            ColoredPlatform platform = Piece<ColoredPlatform>("Platform", p, Vector2i.up);
            platform.one = Kit.Node("One", platform.transform).gameObject;
            platform.two = Kit.Node("Two", platform.transform).gameObject;
            platform.three = Kit.Node("Three", platform.transform).gameObject;
            platform.four = Kit.Node("Four", platform.transform).gameObject;
            platform.opposite = Kit.Node("Opposite", platform.transform).gameObject;
        }

        Passenger Passenger (Vector2i p, PassengerColor color) {
            // The platform is a separate piece on the same tile, laid before the passenger.
            Platform(p);
            Passenger passenger = Piece<Passenger>(color + " Passenger", p, Vector2i.down);
            passenger.color = color;
            // The passenger's first child, not the passenger object itself, gets the Animator.
            passenger.transform.GetChild(0).gameObject.Add<Animator>();
            // A sphere of radius 0.4, centred 0.5 above the tile, on the layer named by
            // Squasher.layer.
            GameObject collider = Kit.Node("Squash Collider", passenger.transform, new Vector3(0f, 0.5f, 0f)).gameObject;
            collider.layer = Squasher.layer;
            collider.Add<SphereCollider>().radius = 0.4f;
            // Purple and orange get their own squash sounds; every other colour, green included,
            // falls through to the green sounds. The cast on the middle branch gives the
            // conditional a common type.
            PlaySquashedSounds sounds = color == PassengerColor.Purple ? collider.Add<PlayPurplePassengerSquashedSounds>()
                : color == PassengerColor.Orange ? (PlaySquashedSounds) collider.Add<PlayOrangePassengerSquashedSounds>()
                : collider.Add<PlayGreenPassengerSquashedSounds>();
            sounds.sounds = assets.sounds;
            return passenger;
        }

        Home Home (Vector2i p, PassengerColor color) {
            Platform(p);
            Home home = Piece<Home>(color + " Home", p, Vector2i.down);
            home.color = color;
            // Like a passenger's, the home's first child gets an Animator; homes get no squash
            // collider.
            home.transform.GetChild(0).gameObject.Add<Animator>();
            return home;
        }

        Door Door (Vector2i p, Vector2i direction, DoorExitType exitType = DoorExitType.Primary) {
            // The door flashes three times, 0.2 seconds lit and 0.2 apart; its exit type is
            // Primary unless given.
            Door door = Piece<Door>("Door", p, direction);
            door.exitType = exitType;
            door.flashCount = 3;
            door.flashLength = 0.2f;
            door.flashGap = 0.2f;
            GameObject doors = Kit.Node("Doors", door.transform).gameObject;
            door.skinnedMeshRenderer = doors.Add<SkinnedMeshRenderer>();
            door.skinnedMeshRenderer.sharedMaterial = Kit.Material("door lights");
            doors.Add<OpenDoors>();
            return door;
        }

        // The train waits outside the board: the inner entry door at the entry, the locomotive and its
        // carriages behind it, the outer entry door, then the curve it comes in by.
        void Entry (Vector2i entry, Vector2i inward, int carriages) {
            Door(entry, inward);
            Vector2i p = entry;
            // Lays carriages + 3 straight tracks from the entry outward. With 2 carriages the
            // tracks run from entry to entry - 4·inward, and p ends at entry - 5·inward.
            for(int i = 0; i <= carriages + 2; i++, p -= inward) {
                LockedTrack(p, inward, TrackType.Straight);
            }
            // The locomotive stands one tile behind the entry, facing inward.
            Kit.Driver(Piece<Locomotive>("Locomotive", entry - inward, inward));
            for(int i = 0; i < carriages; i++) {
                // Carriage i goes at entry - (2 + i)·inward, each with its slime, splash and stink
                // lines.
                Kit.Slime(Piece<Carriage>("Carriage", entry - inward * (2 + i), inward));
            }
            // The outer door stands on the last track, one tile past the last carriage, facing
            // away from the board; the curve starts on the tile after it.
            Door(p + inward, -inward);
            Curve(p, -inward);
        }

        // Each exit: the inner exit door at the board's edge, a track, the outer exit door with its exit
        // type (on an exit track), a track, then the curve the train leaves by.
        void Exit (Vector2i exit, Vector2i outward, DoorExitType type) {
            // The inner door faces back toward the board.
            Door(exit, -outward);
            // Straight tracks cover the exit tile and the next one; the third tile out takes the
            // exit track instead of a locked track.
            LockedTrack(exit, outward, TrackType.Straight);
            LockedTrack(exit + outward, outward, TrackType.Straight);
            // The outer door and the exit track share the third tile out, and only that door
            // carries the exit type.
            Door(exit + outward * 2, outward, type);
            ExitTrack exitTrack = Piece<ExitTrack>("Exit Track", exit + outward * 2, outward);
            exitTrack.type = TrackType.Straight;
            exitTrack.halfTrack = Kit.Node("Half Track", exitTrack.transform).gameObject;
            LockedTrack(exit + outward * 3, outward, TrackType.Straight);
            // The curve starts four tiles past the exit and is recorded for Final.
            exitCurves.Add(Curve(exit + outward * 4, outward));
        }

        // A curve that leads away from the board: its spline starts at the board's side of the tile.
        TrackCurve Curve (Vector2i p, Vector2i outward) {
            TrackCurve curve = Piece<TrackCurve>("Track Curve", p, outward);
            curve.direction = outward;
            // Four points 5 units apart along the piece's forward axis, 0.3 up, starting half a
            // tile back at -0.5, the board-side edge of the tile.
            curve.spline = Kit.Spline(curve.GetComponent<BezierSpline>(), new Vector3(0f, 0.3f, -0.5f), new Vector3(0f, 0.3f, 4.5f), new Vector3(0f, 0.3f, 9.5f), new Vector3(0f, 0.3f, 14.5f));
            // The first child serves as the curved track; the three segment models are added after
            // it.
            curve.curvedTrack = curve.transform.GetChild(0).gameObject;
            for(int i = 0; i < 3; i++) {
                Kit.Model(curve.transform, "Segment " + i);
            }
            return curve;
        }

        // A monolith that rises out of the ground, and the beam it can shine.
        Monolith Monolith (GameObject go) {
            // Reuses a Monolith component already on go, or adds one; Beam below is found or added
            // the same way.
            Monolith monolith = go.GetComponent<Monolith>() ?? go.Add<Monolith>();
            monolith.monolith = Kit.Node("Monolith", go.transform).transform;
            monolith.monolithRenderer = Kit.Model(monolith.monolith);
            monolith.raiseFallParticleSystem = Kit.Node("Dust", go.transform).Add<ParticleSystem>();
            monolith.warpDuration = 1f;
            monolith.warpInitialScale = Vector3.one;
            monolith.warpIntermediateScale = new Vector3(0.5f, 2f, 0.5f);
            // The warp ends 20 units up, passing through a scale of half width and double height.
            monolith.warpFinalPosition = new Vector3(0f, 20f, 0f);
            Beam beam = go.GetComponent<Beam>() ?? go.Add<Beam>();
            beam.beam = Kit.Node("Beam", go.transform).transform;
            beam.beamRenderer = Kit.Model(beam.beam);
            beam.duration = 0.5f;
            // The beam starts with no width or depth, at full height.
            beam.initialScale = new Vector3(0f, 1f, 0f);
            return monolith;
        }

        SecretObstacle SecretObstacle (Vector2i p) {
            SecretObstacle obstacle = Piece<SecretObstacle>("Secret Obstacle", p, Vector2i.up);
            Monolith(obstacle.gameObject);
            // Buried 2 units down and raised flush at 0; a bash dips it to -0.5 over half a
            // second.
            obstacle.buriedY = -2f;
            obstacle.raisedY = 0f;
            obstacle.bashY = -0.5f;
            obstacle.bashDuration = 0.5f;
            obstacle.lightAndWarpDelay = 0.5f;
            obstacle.buriedMaterial = Kit.Material("buried monolith");
            obstacle.shadow = Kit.Node("Shadow", obstacle.transform).gameObject;
            return obstacle;
        }

        /// <summary>
        /// A box on the Squasher's layer, 0.5 above its parent; used for the marker and for each
        /// display.
        /// </summary>
        static GameObject SquashCollider (Transform parent) {
            GameObject collider = Kit.Node("Squash Collider", parent, new Vector3(0f, 0.5f, 0f)).gameObject;
            collider.layer = Squasher.layer;
            collider.Add<BoxCollider>();
            return collider;
        }

        void Marker (Transform parent, Vector2i p) {
            // The marker hangs off the level root rather than the container, at the tile's
            // position in the root's space.
            GameObject go = Kit.Node("Secret Solution Marker", parent, p.ToVector3());
            go.Add<AudioSource>();
            Monolith(go);
            SecretSolutionMarker marker = go.Add<SecretSolutionMarker>();
            marker.levels = assets.levels;
            marker.sounds = assets.sounds;
            marker.hiddenY = -3f;
            // Three heights: hidden at -3, buried at -1.5, raised at 0.
            marker.buriedY = -1.5f;
            marker.raisedY = 0f;
            marker.buriedMaterial = Kit.Material("buried monolith");
            SquashCollider(go.transform).Add<PlayMonolithSquashedSounds>().sounds = assets.sounds;
        }

        // The final level: what decides which obstacles rise, the displays of the secrets done, and the
        // curve that leads to the credits after the four-monolith ending.
        void Final (GameObject root) {
            FinalLevel final = root.Add<FinalLevel>();
            final.durationForCameraZoom = 2f;
            final.delayBeforeSecretEnding = 1f;
            final.delayBetweenLightingObstacles = 0.5f;
            final.delayBetweenObstaclesAndDisplays = 0.5f;
            final.delayBetweenWarpingDisplays = 0.5f;
            // Each list keeps tile-walk order, top row first.
            final.obstaclesForOuterFourPassengers = obstacles[0].ToArray();
            final.obstaclesForFirstCarriageSlimed = obstacles[1].ToArray();
            final.obstaclesForOther = obstacles[2].ToArray();
            // Each X,Y in outer must match exactly one passenger by its local position; Single
            // throws on none or several, so outer has to name passenger tiles.
            final.outerFourPassengers = settings["outer"].Split(' ').Select(t => level.GetComponentsInChildren<Passenger>().Single(p => Vector2i.FromVector3(p.transform.localPosition) == Player.Tile(t))).ToArray();
            // Takes the first locomotive found under the level; Entry lays one for each E tile.
            Locomotive locomotive = level.GetComponentsInChildren<Locomotive>()[0];
            // The first carriage is the one a tile behind the locomotive along its facing, which
            // Entry puts at entry - 2·inward; the positions are compared exactly.
            final.firstCarriage = level.GetComponentsInChildren<Carriage>().Single(c => c.transform.localPosition == locomotive.transform.localPosition - locomotive.transform.forward);
            // Each token is A:B and is split by Display; the number of tokens sets the number of
            // displays.
            string[] displays = settings["displays"].Split(' ');
            final.secretSolutionDisplays = new SecretSolutionDisplay[displays.Length];
            for(int i = 0; i < displays.Length; i++) {
                // Islands sit 3 units apart from x = -3 at z = 4, so three displays go at -3, 0
                // and 3.
                final.secretSolutionDisplays[i] = Display(root.transform, new Vector3(-3f + i * 3f, 0f, 4f), displays[i]);
            }
            foreach(SecretSolutionDisplay display in final.secretSolutionDisplays) {
                // Every display gets the whole array, itself included.
                display.linkedDisplays = final.secretSolutionDisplays;
            }
            // The regular curve is the first exit the tile walk laid: the topmost X or Y, leftmost
            // within its row.
            final.regularTrackCurve = exitCurves[0];
            // A second curve on that curve's tile and heading, built inactive.
            final.creditsTrackCurve = Curve(Vector2i.FromVector3(exitCurves[0].transform.localPosition), exitCurves[0].direction);
            final.creditsTrackCurve.gameObject.SetActive(false);
        }

        SecretSolutionDisplay Display (Transform parent, Vector3 position, string stages) {
            GameObject island = Kit.Node("Floating Island", parent, position).gameObject;
            island.Add<Floating>().floatingChildren = new Transform[0];
            GameObject go = Kit.Node("Secret Solution Display", island.transform);
            go.Add<AudioSource>();
            Monolith(go);
            SecretSolutionDisplay display = go.Add<SecretSolutionDisplay>();
            display.sounds = assets.sounds;
            display.buriedY = -1.5f;
            display.raisedY = 0f;
            display.dropDuration = 1f;
            display.dropPositionOffset = new Vector3(0f, -20f, 0f);
            display.buriedMaterial = Kit.Material("buried monolith");
            // For "2:5" the first stage index is 2 and the second is 5; a token without a colon
            // makes the second lookup throw.
            display.firstStageIndex = int.Parse(stages.Split(':')[0]);
            display.secondStageIndex = int.Parse(stages.Split(':')[1]);
            SquashCollider(go.transform).Add<PlayMonolithSquashedSounds>().sounds = assets.sounds;
            return display;
        }

        void Camera () {
            GameObject go = Kit.Node("Main Camera");
            go.tag = "MainCamera";
            UnityEngine.Camera camera = go.Add<UnityEngine.Camera>();
            camera.orthographic = true;
            go.Add<AudioListener>();
            go.Add<PhysicsRaycaster>();
            AutoSizeCamera autoSize = go.Add<AutoSizeCamera>();
            // Width is the longest row and height the row count.
            int width = rows.Max(r => r.Length), height = rows.Count;
            foreach(Vector2 corner in new[] { new Vector2(0, 0), new Vector2(width - 1, 0), new Vector2(width - 1, height - 1), new Vector2(0, height - 1) }) {
                // Corner y values are negated, as is the target's z below, so row y maps to -y.
                // For an 8 by 6 grid the corners are (0,0), (7,0), (7,-5) and (0,-5), and the
                // target is (3.5, 0, -2.5).
                autoSize.points.Add(new Vector2(corner.x, -corner.y));
            }
            autoSize.mouseMaximumTileWidthInches = 0.8f;
            autoSize.mouseMaximumZoomedTileWidthInches = 1.6f;
            autoSize.touchMaximumTileWidthInches = 0.6f;
            autoSize.touchMaximumZoomedTileWidthInches = 1.2f;
            autoSize.zoom = 1f;
            autoSize.distance = 30f;
            autoSize.target = new Vector3((width - 1) * 0.5f, 0f, -(height - 1) * 0.5f);
        }

        /// <summary>
        /// The order matters: Interface assigns buttons by index, from 0 for Fast Forward to 6 for
        /// Level Select.
        /// </summary>
        public static readonly string[] ButtonNames = { "Fast Forward", "Resume", "Play", "Stop", "Undo", "Reset", "Level Select" };

        void Interface () {
            LevelUI ui = Kit.Ui("Level UI", null, Kit.FullScreen).gameObject.Add<LevelUI>();
            ui.buttons = Kit.Group("Buttons", ui.transform, Kit.FullScreen);
            ui.titleScreen = Kit.Group("Title", ui.transform, Kit.FullScreen);
            Button[] buttons = new Button[ButtonNames.Length];
            for(int i = 0; i < buttons.Length; i++) {
                // The first four stack at the right edge, with i from 0 to 3 at y 20, 110, 200 and
                // 290; the rest line the bottom from x 20 in steps of 100.
                float x = i < 4 ? Screen.width - 120f : 20f + (i - 4) * 100f;
                float y = i < 4 ? 20f + (i % 2) * 90f + (i / 2) * 180f : 20f;
                buttons[i] = Kit.Button(ButtonNames[i], ui.buttons.transform, Kit.Rect(x, y, 80f, 80f));
                buttons[i].gameObject.Add<DragFromButton>();
                // Tooltips sit to the left of the right column and above the bottom row.
                ButtonTooltip(buttons[i], i < 4 ? Kit.Rect(x - 170f, y + 20f, 160f, 40f) : Kit.Rect(x - 40f, y + 90f, 160f, 40f));
            }
            ui.fastForwardSimulation = buttons[0];
            ui.resumeSimulation = buttons[1];
            ui.startSimulation = buttons[2];
            ui.stopSimulation = buttons[3];
            ui.undo = buttons[4];
            ui.resetLevel = buttons[5];
            ui.returnToLevelSelect = buttons[6];
            // Fast Forward, Resume and Stop start hidden; Play, Undo, Reset and Level Select show.
            buttons[0].gameObject.SetActive(false);
            buttons[1].gameObject.SetActive(false);
            buttons[3].gameObject.SetActive(false);
            ui.levelName = Kit.Ui("Level Name", ui.transform, Kit.Rect(20f, Screen.height - 60f, 400f, 40f)).gameObject.Add<TextMeshProUGUI>();
            ui.levelName.raycastTarget = false;
        }

        // A tooltip beside a button, naming it; its group is hidden until the pointer is over the button.
        static void ButtonTooltip (Button button, Rect rect) {
            // Kit.Ui places by world position, so the group and its label share one screen
            // rectangle; the group starts invisible and lets raycasts through, so it does not
            // catch clicks meant for the button.
            CanvasGroup group = Kit.Group("Tooltip", button.transform, rect);
            group.alpha = 0f;
            group.blocksRaycasts = false;
            Kit.Text("Label", group.transform, rect, button.name);
            button.gameObject.Add<Tooltip>().group = group;
        }

        // The swipe tutorial: a finger on the screen that shows the way from the active track toward the exit.
        void Tutorial (Build build, Simulator simulator) {
            SwipeTutorial tutorial = Kit.Ui("Swipe Tutorial", null, Kit.FullScreen).gameObject.Add<SwipeTutorial>();
            tutorial.build = build;
            tutorial.level = level;
            tutorial.simulator = simulator;
            // An 80-pixel finger image at the bottom left that ignores raycasts.
            tutorial.fingerIndicator = Kit.Ui("Finger", tutorial.transform, Kit.Rect(0f, 0f, 80f, 80f)).gameObject.Add<Image>();
            tutorial.fingerIndicator.raycastTarget = false;
            tutorial.durationPerTile = 0.25f;
            tutorial.maxLength = 4f;
            tutorial.pause = 0.5f;
            tutorial.delayAfterDrawingTrack = 2f;
        }

        void Island () {
            int width = rows.Max(r => r.Length), height = rows.Count;
            MeshRenderer island = Kit.Node("island").Add<MeshRenderer>();
            island.sharedMaterial = Kit.Material("island");
            // The bounds are centred under the board's middle, half a unit down, with one tile of
            // margin on every side: an 8 by 6 grid gives a box 10 by 1 by 8.
            island.localBounds = new Bounds(new Vector3((width - 1) * 0.5f, -0.5f, -(height - 1) * 0.5f), new Vector3(width + 2f, 1f, height + 2f));
        }
    }
}
