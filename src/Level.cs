/*
 * Runs one grid puzzle level in Unity. It gathers floor tiles and placed pieces from its children
 * and lets the player lay and remove track between tiles. It also saves, resets, undoes and redoes
 * those edits. Awake hashes puzzleScript and locks every piece already under the level; OnEnable
 * builds the tile set and the piece list; Start waits for the Progress object to load before Setup
 * restores saved track and adds partial stubs. Connect and Disconnect edit the shared pieces list
 * and log each added or removed track in a pending undo batch that PushUndoGroup closes, and most
 * edits end by refreshing the reset flag, wormhole stubs and platform shapes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class Level : MonoBehaviour
{
  /// <summary>
  /// Read by SetPassengersRotation, which adds extra yaw for Right, and by
  /// FlipObstaclesToMatchSlant, which mirrors flagged obstacles for any slant other than Left.
  /// </summary>
  public enum LevelSlant
  {
    Left,
    Right
  }

  public LevelDatabase levels;

  public Material lights;
  public Sounds sounds;

  public Transform container;

  /// <summary>
  /// Its text is MD5-hashed in Awake, and that hash is the key for this level's saved progress, so
  /// a changed script no longer finds an earlier save.
  /// </summary>
  [HideInInspector]
  [SerializeField]
  [TextArea(1, 10)]
  public string puzzleScript;

  public Floor evenFloor;

  public Floor oddFloor;

  public Obstacle obstacle;

  public Home purpleHome;
  public Home orangeHome;
  public Home greenHome;
  public Home wildcardHome;

  public Passenger purplePassenger;
  public Passenger orangePassenger;
  public Passenger greenPassenger;
  [HideInInspector]
  [SerializeField]
  public PassengerColor firstAlien;
  [HideInInspector]
  [SerializeField]
  public PassengerColor secondAlien = PassengerColor.Orange;

  public ColoredPlatform evenPurplePlatform;
  public ColoredPlatform oddPurplePlatform;
  public ColoredPlatform evenOrangePlatform;
  public ColoredPlatform oddOrangePlatform;
  public ColoredPlatform evenGreenPlatform;
  public ColoredPlatform oddGreenPlatform;
  public ColoredPlatform evenWildcardPlatform;
  public ColoredPlatform oddWildcardPlatform;

  public Track curvedTrack;

  public Track partialTrack;
  public Track straightTrack;
  public Track straightTrackExit;
  public Track crossing;

  public Locomotive locomotive;
  public Carriage carriage;

  public Door door;

  public Tunnel tunnel;

  public Edge edgeX;
  public Edge edgeY;

  public Wormhole wormhole;

  public TrackCurve[] trackCurves;

  public LevelSlant slant;

  /// <summary>
  /// Every piece the grid queries scan, in list order; ImportPieces rebuilds it from child
  /// components, and the Add helpers and Remove keep it in step with created and destroyed pieces.
  /// </summary>
  private List<Piece> pieces;
  /// <summary>
  /// Cells that hold a Floor; IsValid tests membership, so a cell missing here is off the board and
  /// counts as blocked.
  /// </summary>
  private HashSet<Vector2i> tiles;

  /// <summary>
  /// Cached by CalculateIfCanResetChanges; true while any unlocked track that is not a partial stub
  /// exists.
  /// </summary>
  private bool canResetChanges;

  public UnityEvent onReset;

  /// <summary>
  /// Entries pushed since the last committed group; they sit at the end of undoEntries and are not
  /// yet counted in undoGroups.
  /// </summary>
  private int currentUndoEntriesCount;
  /// <summary>
  /// Number of committed groups currently applied; groups at or after this index are redo history.
  /// </summary>
  private int currentUndoGroupIndex;

  /// <summary>
  /// Flat list of all entries; group k starts at the sum of the sizes of the groups before it.
  /// </summary>
  private List<TrackUndoEntry> undoEntries;
  private List<int> undoGroups;

  public UnityEvent onUndo;

  public UnityEvent onRedo;

  /// <summary>
  /// Bounds of the floor tiles, with right and bottom exclusive, so Width and Height are tile
  /// counts.
  /// </summary>
  private int left;
  private int right;
  private int top;
  private int bottom;
  /// <summary>
  /// Lowercase hex MD5 of puzzleScript, used as the Progress key for this level.
  /// </summary>
  private string hash;

  private Progress progress;

  public int Width => right - left;
  public int Height => bottom - top;

  public string Hash => hash;

  /// <summary>
  /// Locking runs here, before any saved or player track exists, so every piece authored under the
  /// level becomes fixed; pieces made later by CreatePiece never pass through this loop.
  /// </summary>
  private void Awake()
  {
    canResetChanges = false;

    hash = CalculateHash();

    SetPassengersRotation();
    LockPieces();
  }

  /// <summary>
  /// The undo lists are rebuilt on each enable, which drops any history. Tiles must be imported
  /// before the door and wormhole steps, because those call IsValid and the piece queries. Twins
  /// must be set before wormhole stubs are shown.
  /// </summary>
  private void OnEnable()
  {
    undoEntries = new List<TrackUndoEntry>();
    undoGroups = new List<int>();

    ImportTiles();
    ImportPieces();
    SetDoorTypes();
    TwinWormholes();
    UpdateWormholeTracks();
  }

  /// <summary>
  /// Setup needs saved data from Progress, so when that data is not loaded yet a coroutine polls
  /// once per frame until it is.
  /// </summary>
  private void Start()
  {
    progress = FindObjectOfType<Progress>();

    if (progress.Loaded)
    {
      Setup();
    }
    else
    {
      StartCoroutine(SetupWhenReady());
    }
  }

  private IEnumerator SetupWhenReady()
  {
    while (!progress.Loaded)
    {
      yield return null;
    }

    Setup();
  }

  /// <summary>
  /// Order matters. Saved track is added first, so CreatePartialTracks only stubs ends that are
  /// still open, and platforms are then shaped around that track. ImportPieces rebuilds the list
  /// from the children with fresh positions, and secret-obstacle clearing runs on the complete set.
  /// </summary>
  private void Setup()
  {
    LoadProgress();
    CreatePartialTracks();
    UpdatePlatforms();
    ImportPieces();
    RemoveAllTrackOverlappingSecretObstacles();
    FlipObstaclesToMatchSlant();
  }

  /// <summary>
  /// A floor at x covers x to x+1, so floors at x = 0 to 4 give left 0, right 5 and Width 5. Cells
  /// come from each floor's localPosition via Vector2i.FromVector3.
  /// </summary>
  private void ImportTiles()
  {
    tiles = new HashSet<Vector2i>();

    top = left = int.MaxValue;
    bottom = right = int.MinValue;

    foreach (var floor in GetComponentsInChildren<Floor>())
    {
      var position = Vector2i.FromVector3(floor.transform.localPosition);
      tiles.Add(position);

      if (position.x < left)
      {
        left = position.x;
      }

      if (position.x + 1 > right)
      {
        right = position.x + 1;
      }

      if (position.y < top)
      {
        top = position.y;
      }

      if (position.y + 1 > bottom)
      {
        bottom = position.y + 1;
      }
    }
  }

  /// <summary>
  /// Passengers get yaw -160 minus the level's own local rotation, and 35 less for a right slant;
  /// an unrotated level slanted right gives -195. Inactive passengers are included, so they face
  /// correctly once shown.
  /// </summary>
  public void SetPassengersRotation()
  {
    var euler = new Vector3(0, -160, 0) - transform.localEulerAngles;
    if (slant == LevelSlant.Right)
    {
      euler.y -= 35;
    }
    var rotation = Quaternion.Euler(euler);

    foreach (var passenger in GetComponentsInChildren<Passenger>(true))
    {
      passenger.rotationToFaceCamera = rotation;
      passenger.transform.localRotation = rotation;
    }
  }

  private void LockPieces()
  {
    foreach (var piece in GetComponentsInChildren<Piece>(true))
    {
      piece.locked = true;
    }
  }

  /// <summary>
  /// Only active pieces are collected, and each one recomputes its grid position and direction from
  /// its transform, overwriting whatever it held before.
  /// </summary>
  private void ImportPieces()
  {
    pieces = new List<Piece>(GetComponentsInChildren<Piece>());

    foreach (var piece in pieces)
    {
      piece.direction = piece.CalculateDirection();
      piece.position = piece.CalculatePosition();
    }
  }

  /// <summary>
  /// A door whose forward cell is on the board is an inner door, otherwise an outer one. The piece
  /// in the cell behind it decides entry or exit: a Locomotive there makes an inner entry, and a
  /// Carriage there makes an outer entry.
  /// </summary>
  private void SetDoorTypes()
  {
    foreach (var door in GetPieces<Door>())
    {
      if (IsValid(door.position + door.direction))
      {
        bool innerEntry = GetPieceAt<Locomotive>(door.position - door.direction) != null;

        if (innerEntry)
        {
          door.Type = DoorType.InnerEntry;
        }
        else
        {
          door.Type = DoorType.InnerExit;
        }
      }
      else
      {
        bool outerEntry = GetPieceAt<Carriage>(door.position - door.direction) != null;

        if (outerEntry)
        {
          door.Type = DoorType.OuterEntry;
        }
        else
        {
          door.Type = DoorType.OuterExit;
        }
      }
    }
  }

  /// <summary>
  /// Pairs wormholes in pieces order, and the first one found becomes the partner of every later
  /// one. With exactly two they are each other's Twin; with more, each later one points at the
  /// first and the first keeps the last.
  /// </summary>
  private void TwinWormholes()
  {
    Wormhole first = null;

    foreach (var piece in pieces)
    {
      if (piece is Wormhole)
      {
        Wormhole wormhole = piece as Wormhole;

        if (first)
        {
          first.Twin = wormhole;
          wormhole.Twin = first;
        }
        else
        {
          first = wormhole;
        }
      }
    }
  }

  /// <summary>
  /// A wormhole shows a stub toward a neighbor only when the track in that neighbor connects back
  /// to the wormhole's cell.
  /// </summary>
  private void UpdateWormholeTracks()
  {
    foreach (var piece in pieces)
    {
      if (piece is Wormhole)
      {
        Wormhole wormhole = piece as Wormhole;

        wormhole.up.SetActive(IsConnected(wormhole.position + Vector2i.up, wormhole.position));
        wormhole.down.SetActive(IsConnected(wormhole.position + Vector2i.down, wormhole.position));
        wormhole.left.SetActive(IsConnected(wormhole.position + Vector2i.left, wormhole.position));
        wormhole.right.SetActive(IsConnected(wormhole.position + Vector2i.right, wormhole.position));
      }
    }
  }

  /// <summary>
  /// Each open end of a non-crossing track that leads into an empty on-board cell gets a partial
  /// track facing back at it. New tracks are appended after the loop, because adding to pieces
  /// while iterating it would throw. The list is returned so ResetChanges can log the stubs as undo
  /// additions.
  /// </summary>
  private List<Track> CreatePartialTracks()
  {
    var partialTracks = new List<Track>();

    foreach (var piece in pieces)
    {
      if (piece is Track)
      {
        var track = (Track)piece;

        if (track.type == TrackType.Crossing)
        {
          continue;
        }

        var connections = track.Connections;

        if (connections == null)
        {
          continue;
        }

        foreach (var direction in connections)
        {
          Vector2i checkPosition = piece.position + direction;

          if (IsEmpty(checkPosition))
          {
            partialTracks.Add(CreatePartialTrack(checkPosition, -direction));
          }
        }
      }
    }

    foreach (var track in partialTracks)
    {
      pieces.Add(track);
    }

    return partialTracks;
  }

  public void UpdatePlatforms()
  {
    foreach (var piece in pieces)
    {
      if (piece is ColoredPlatform)
      {
        UpdateColoredPlatform(piece as ColoredPlatform);
      }
    }
  }

  /// <summary>
  /// All platform variants are hidden first, so at most one is showing after each call.
  /// </summary>
  private void UpdateColoredPlatform(ColoredPlatform platform)
  {
    platform.one.SetActive(false);
    platform.two.SetActive(false);
    platform.three.SetActive(false);
    platform.four.SetActive(false);
    platform.opposite.SetActive(false);

    // Special case: a home shares the platform's cell, exactly one adjacent track is a partial
    // stub, and the cell that stub points into holds a locked non-crossing track. Home and
    // platform then sit at ground level with no variant shown.
    Home homeBehindPlatform = GetPieceAt<Home>(platform.position);

    if (homeBehindPlatform)
    {
      List<Track> tracksBehindPlatform = GetPiecesAdjacentTo<Track>(platform.position);

      if (tracksBehindPlatform.Count > 0)
      {
        Track firstTrackBehindPlatform = tracksBehindPlatform[0];
        Track secondTrackBehindPlatform = GetPieceAt<Track>(firstTrackBehindPlatform.position + firstTrackBehindPlatform.direction);

        if (tracksBehindPlatform.Count <= 1 &&
            firstTrackBehindPlatform.type == TrackType.Partial &&
            secondTrackBehindPlatform &&
            secondTrackBehindPlatform.type != TrackType.Crossing &&
            secondTrackBehindPlatform.locked)
        {
          homeBehindPlatform.transform.localPosition = homeBehindPlatform.position.ToVector3();
          platform.transform.localPosition = platform.position.ToVector3();
          return;
        }
      }
    }

    // Otherwise the shape follows which neighboring cells hold track, and any track raises
    // platform, passenger and home by 0.3. One neighbor gives a single piece and two opposite
    // neighbors a straight pair. Two at right angles give a corner, three a T facing the open
    // side, and four a cross.
    var trackDirections = GetDirectionsAdjacentTo<Track>(platform.position);
    var offset = Vector3.zero;
    var passenger = GetPieceAt<Passenger>(platform.position);

    if (trackDirections.Count > 0)
    {
      offset = new Vector3(0f, 0.3f, 0f);

      if (trackDirections.Count == 1)
      {
        platform.one.SetActive(true);
        platform.transform.localRotation = Quaternion.LookRotation(trackDirections[0].Rotate(1).ToVector3(), Vector3.up);
      }
      else if (trackDirections.Count == 2)
      {
        if (trackDirections[0] == -trackDirections[1])
        {
          platform.one.SetActive(true);
          platform.opposite.SetActive(true);
          if (trackDirections[0] == Vector2i.up || trackDirections[0] == Vector2i.down)
          {
            platform.transform.localRotation = Quaternion.LookRotation(Vector2i.left.ToVector3(), Vector3.up);
          }
          else
          {
            platform.transform.localRotation = Quaternion.identity;
          }
        }
        else
        {
          platform.two.SetActive(true);
          // Takes whichever of the two directions equals the other rotated once by Rotate(1), so
          // the corner faces the same way whatever order the directions were found in.
          var rotatedDirection = trackDirections[0] == trackDirections[1].Rotate(1) ? trackDirections[0] : trackDirections[1];
          platform.transform.localRotation = Quaternion.LookRotation(rotatedDirection.ToVector3(), Vector3.up);
        }
      }
      else if (trackDirections.Count == 3)
      {
        platform.three.SetActive(true);
        var missingDirection = Vector2i.zero;

        // Finds the cardinal side without track; when none is missing, the rotation is left as it
        // was.
        foreach (var direction in Vector2i.fourCardinals)
        {
          if (trackDirections.IndexOf(direction) == -1)
          {
            missingDirection = direction;
            break;
          }
        }

        if (missingDirection != Vector2i.zero)
        {
          platform.transform.localRotation = Quaternion.LookRotation(missingDirection.ToVector3(), Vector3.up);
        }
      }
      else if (trackDirections.Count == 4)
      {
        platform.four.SetActive(true);
        platform.transform.localRotation = Quaternion.identity;
      }
    }

    platform.transform.localPosition = platform.position.ToVector3() + offset;

    if (passenger)
    {
      passenger.transform.localPosition = passenger.position.ToVector3() + offset;
    }

    if (homeBehindPlatform)
    {
      homeBehindPlatform.transform.localPosition = homeBehindPlatform.position.ToVector3() + offset;
    }
  }

  private GameObject CreateGameObject(GameObject prefab)
  {
    var instance = Instantiate(prefab);
    instance.transform.parent = container.transform;
    return instance;
  }

  /// <summary>
  /// Clones the prefab under container and applies the given grid position and direction to the
  /// clone's transform. The clone is not added to pieces; AddPiece and the Add helpers do that.
  /// </summary>
  private P CreatePiece<P>(P piece, Vector2i position, Vector2i direction)
    where P : Piece
  {
    var instance = CreateGameObject(piece.gameObject);
    P state = instance.GetComponent<P>();
    state.position = position;
    state.direction = direction;
    state.SetTransformFromState();
    return state;
  }

  private Track CreatePartialTrack(Vector2i position, Vector2i direction)
  {
    return CreatePiece(partialTrack, position, direction);
  }

  /// <summary>
  /// The prefab and its facing come from the unordered pair of directions. Up-down is straight
  /// facing up and left-right is straight facing right. The corners use curvedTrack facing up for
  /// up-right, down for down-left, left for up-left and right for down-right. Any other pair, such
  /// as two equal directions, returns null.
  /// </summary>
  private Track CreateTrack(Vector2i position, Vector2i directionA, Vector2i directionB)
  {
    Track track = null;
    var rotation = Vector2i.zero;

    if (directionA == Vector2i.up && directionB == Vector2i.down || directionB == Vector2i.up && directionA == Vector2i.down)
    {
      track = straightTrack;
      rotation = Vector2i.up;
    }
    else if (directionA == Vector2i.left && directionB == Vector2i.right || directionB == Vector2i.left && directionA == Vector2i.right)
    {
      track = straightTrack;
      rotation = Vector2i.right;
    }
    else if (directionA == Vector2i.up && directionB == Vector2i.right || directionB == Vector2i.up && directionA == Vector2i.right)
    {
      track = curvedTrack;
      rotation = Vector2i.up;
    }
    else if (directionA == Vector2i.down && directionB == Vector2i.left || directionB == Vector2i.down && directionA == Vector2i.left)
    {
      track = curvedTrack;
      rotation = Vector2i.down;
    }
    else if (directionA == Vector2i.up && directionB == Vector2i.left || directionB == Vector2i.up && directionA == Vector2i.left)
    {
      track = curvedTrack;
      rotation = Vector2i.left;
    }
    else if (directionA == Vector2i.down && directionB == Vector2i.right || directionB == Vector2i.down && directionA == Vector2i.right)
    {
      track = curvedTrack;
      rotation = Vector2i.right;
    }

    if (track != null)
    {
      return CreatePiece(track, position, rotation);
    }

    return null;
  }

  private P AddPiece<P>(P piece, Vector2i position, Vector2i direction)
    where P : Piece
  {
    var state = CreatePiece(piece, position, direction);
    pieces.Add(state);
    return state;
  }

  private Track AddPartialTrack(Vector2i position, Vector2i direction)
  {
    var track = CreatePartialTrack(position, direction);
    pieces.Add(track);
    return track;
  }

  private Track AddTrack(Vector2i position, Vector2i directionA, Vector2i directionB)
  {
    var track = CreateTrack(position, directionA, directionB);
    pieces.Add(track);
    return track;
  }

  /// <summary>
  /// Lays track from the cell at position toward its neighbor in direction and returns whether
  /// anything changed. A wormhole in that neighbor moves the far end to the cell beyond its twin in
  /// the same direction, and a wormhole without a twin refuses. Both cells must be on the board and
  /// unblocked, and the near cell may not hold a wormhole.
  /// </summary>
  public bool Connect(Vector2i position, Vector2i direction)
  {
    Vector2i checkPosition = position + direction;

    Wormhole wormhole = GetPieceAt<Wormhole>(checkPosition);

    if (wormhole)
    {
      Wormhole twin = wormhole.Twin;

      if (twin)
      {
        checkPosition = twin.position + direction;
      }
      else
      {
        return false;
      }
    }

    if (IsBlocked(position) || IsBlocked(checkPosition) || GetPieceAt<Wormhole>(position))
    {
      return false;
    }

    Track trackBeforeHead = GetPieceAt<Track>(position);

    // A crossing at the near end is passed through untouched. Any other track there must be a
    // partial stub not already pointing this way, since full tracks have no free end.
    if (trackBeforeHead != null && trackBeforeHead.type != TrackType.Crossing)
    {
      if (trackBeforeHead.Connected(direction))
      {
        return false;
      }

      if (trackBeforeHead.type != TrackType.Partial)
      {
        return false;
      }
    }

    Track trackAfterHead = GetPieceAt<Track>(checkPosition);

    // The far end accepts an empty cell, a partial stub to extend, or a crossing.
    if (trackAfterHead != null && trackAfterHead.type != TrackType.Partial && trackAfterHead.type != TrackType.Crossing)
    {
      return false;
    }

    // At the near end, an empty cell gets a new stub along direction, and a stub is swapped for a
    // full track joining its old direction and the new one. Example: a stub pointing left,
    // connected right, becomes a horizontal straight. Each swap is logged as Added then Removed in
    // the pending undo batch.
    if (trackBeforeHead == null)
    {
      AddPartialTrack(position, direction);
      PushUndo(PieceAction.Added, TrackType.Partial, position, direction);
    }
    else if (trackBeforeHead.type == TrackType.Partial)
    {
      var track = AddTrack(position, trackBeforeHead.direction, direction);
      PushUndo(PieceAction.Added, track.type, track.position, track.direction);
      PushUndo(PieceAction.Removed, trackBeforeHead.type, trackBeforeHead.position, trackBeforeHead.direction);
      Remove(trackBeforeHead);
    }

    Track newTrackAfterHead;

    // The far end mirrors this with -direction, facing back toward the near end, and an existing
    // crossing is reused as is.
    if (trackAfterHead == null)
    {
      newTrackAfterHead = AddPartialTrack(checkPosition, -direction);
      PushUndo(PieceAction.Added, TrackType.Partial, checkPosition, -direction);
    }
    else if (trackAfterHead.type == TrackType.Crossing)
    {
      newTrackAfterHead = trackAfterHead;
    }
    else
    {
      newTrackAfterHead = AddTrack(checkPosition, trackAfterHead.direction, -direction);
      PushUndo(PieceAction.Added, newTrackAfterHead.type, newTrackAfterHead.position, newTrackAfterHead.direction);
      PushUndo(PieceAction.Removed, trackAfterHead.type, trackAfterHead.position, trackAfterHead.direction);
      Remove(trackAfterHead);
    }

    // New pieces change reset eligibility, wormhole stubs and platform shapes, so all three are
    // refreshed before the sound plays at the far end's audio.
    CalculateIfCanResetChanges();
    UpdateWormholeTracks();
    UpdatePlatforms();

    if (wormhole)
    {
      sounds.Play(sounds.track_create_wormhole, newTrackAfterHead.audio);
    }
    else
    {
      sounds.Play(sounds.track_create, newTrackAfterHead.audio);
    }

    return true;
  }

  /// <summary>
  /// Removes the link between the cell at position and its neighbor in direction, following a
  /// twinned wormhole as Connect does. Both ends must hold track connected toward each other, and
  /// neither may be locked unless it is a crossing.
  /// </summary>
  public bool Disconnect(Vector2i position, Vector2i direction)
  {
    Vector2i checkPosition = position + direction;

    Wormhole wormhole = GetPieceAt<Wormhole>(checkPosition);

    if (wormhole)
    {
      Wormhole twin = wormhole.Twin;

      if (twin)
      {
        checkPosition = twin.position + direction;
      }
      else
      {
        return false;
      }
    }

    var trackBeforeHead = GetPieceAt<Track>(position);

    if (trackBeforeHead == null || !trackBeforeHead.Connected(direction) || (trackBeforeHead.locked && trackBeforeHead.type != TrackType.Crossing))
    {
      return false;
    }

    var trackAfterHead = GetPieceAt<Track>(checkPosition);

    if (trackAfterHead == null || !trackAfterHead.Connected(-direction) || (trackAfterHead.locked && trackAfterHead.type != TrackType.Crossing))
    {
      return false;
    }

    // A full track at either end is replaced by a stub along its remaining connection, a stub is
    // simply removed, and crossings stay. Every change is logged in the pending undo batch.
    if (trackBeforeHead.type != TrackType.Crossing)
    {
      if (trackBeforeHead.type != TrackType.Partial)
      {
        var directionBeforeHead = trackBeforeHead.GetOtherConnection(direction);
        var replacementTrackBeforeHead = AddPartialTrack(position, directionBeforeHead);
        PushUndo(PieceAction.Added, replacementTrackBeforeHead.type, replacementTrackBeforeHead.position, replacementTrackBeforeHead.direction);
      }

      PushUndo(PieceAction.Removed, trackBeforeHead.type, trackBeforeHead.position, trackBeforeHead.direction);
      Remove(trackBeforeHead);
    }

    // Random.Range with int arguments excludes the upper bound, so any clip in the array can be
    // picked; links through a wormhole use their own clip set.
    var sound = sounds.track_remove[UnityEngine.Random.Range(0, sounds.track_remove.Length)];

    if (wormhole)
    {
      sound = sounds.track_remove_wormhole[UnityEngine.Random.Range(0, sounds.track_remove_wormhole.Length)];
    }

    if (trackAfterHead.type != TrackType.Crossing)
    {
      if (trackAfterHead.type != TrackType.Partial)
      {
        var directionAfterHead = trackAfterHead.GetOtherConnection(-direction);
        var replacementTrackAfterHead = AddPartialTrack(checkPosition, directionAfterHead);
        PushUndo(PieceAction.Added, replacementTrackAfterHead.type, replacementTrackAfterHead.position, replacementTrackAfterHead.direction);
      }

      PushUndo(PieceAction.Removed, trackAfterHead.type, trackAfterHead.position, trackAfterHead.direction);
      // The far track is destroyed only after the chosen clip's length, because the sound plays at
      // its audio; with no clip it goes at once.
      Remove(trackAfterHead, (sound == null || sound.clip == null) ? 0f : sound.clip.length);
    }

    CalculateIfCanResetChanges();
    UpdateWormholeTracks();
    UpdatePlatforms();

    sounds.Play(sound, trackAfterHead.audio);

    return true;
  }

  /// <summary>
  /// Returns the live list itself, so a caller that changes it changes the level's state.
  /// </summary>
  public List<Piece> GetPieces()
  {
    return pieces;
  }

  /// <summary>
  /// These query helpers scan pieces linearly in list order, so when several pieces share a cell
  /// the singular forms return the one added first.
  /// </summary>
  public P GetPiece<P>()
    where P : Piece
  {
    foreach (var piece in pieces)
    {
      if (piece is P)
      {
        return (P)piece;
      }
    }

    return null;
  }

  public List<P> GetPieces<P>()
    where P : Piece
  {
    var results = new List<P>();

    foreach (var piece in pieces)
    {
      if (piece is P)
      {
        results.Add((P)piece);
      }
    }

    return results;
  }

  public Piece GetPieceAt(Vector2i p)
  {
    foreach (var piece in pieces)
    {
      if (piece.position == p)
      {
        return piece;
      }
    }

    return null;
  }

  public P GetPieceAt<P>(Vector2i p)
    where P : Piece
  {
    foreach (var piece in pieces)
    {
      if (piece.position == p && piece is P)
      {
        return (P)piece;
      }
    }

    return null;
  }

  public List<Piece> GetPiecesAt(Vector2i p)
  {
    var results = new List<Piece>();

    foreach (var piece in pieces)
    {
      if (piece.position == p)
      {
        results.Add(piece);
      }
    }

    return results;
  }

  public List<P> GetPiecesAt<P>(Vector2i p)
    where P : Piece
  {
    var results = new List<P>();

    foreach (var piece in pieces)
    {
      if (piece.position == p && piece is P)
      {
        results.Add((P)piece);
      }
    }

    return results;
  }

  /// <summary>
  /// Adjacency means the offset from p passes IsCardinal; the Directions forms return those offsets
  /// instead of the pieces.
  /// </summary>
  public Piece GetPieceAdjacentTo(Vector2i p)
  {
    foreach (var piece in pieces)
    {
      if ((piece.position - p).IsCardinal())
      {
        return piece;
      }
    }

    return null;
  }

  public P GetPieceAdjacentTo<P>(Vector2i p)
    where P : Piece
  {
    foreach (var piece in pieces)
    {
      if ((piece.position - p).IsCardinal() && piece is P)
      {
        return (P)piece;
      }
    }

    return null;
  }

  public List<Piece> GetPiecesAdjacentTo(Vector2i p)
  {
    var results = new List<Piece>();

    foreach (var piece in pieces)
    {
      if ((piece.position - p).IsCardinal())
      {
        results.Add(piece);
      }
    }

    return results;
  }

  public List<P> GetPiecesAdjacentTo<P>(Vector2i p)
    where P : Piece
  {
    var results = new List<P>();

    foreach (var piece in pieces)
    {
      if ((piece.position - p).IsCardinal() && piece is P)
      {
        results.Add((P)piece);
      }
    }

    return results;
  }

  public List<Vector2i> GetDirectionsAdjacentTo(Vector2i p)
  {
    var results = new List<Vector2i>();

    foreach (var piece in pieces)
    {
      var direction = piece.position - p;

      if (direction.IsCardinal())
      {
        results.Add(direction);
      }
    }

    return results;
  }

  public List<Vector2i> GetDirectionsAdjacentTo<P>(Vector2i p)
    where P : Piece
  {
    var results = new List<Vector2i>();

    foreach (var piece in pieces)
    {
      var direction = piece.position - p;

      if (direction.IsCardinal() && piece is P)
      {
        results.Add(direction);
      }
    }

    return results;
  }

  /// <summary>
  /// Tells whether Connect could link a to b, without changing anything. It uses the same blocking,
  /// stub and full-track tests, but with no wormhole redirection, and a crossing at either cell
  /// makes it fail.
  /// </summary>
  public bool CouldConnect(Vector2i a, Vector2i b)
  {
    var direction = b - a;

    if (IsBlocked(a) || IsBlocked(b))
    {
      return false;
    }

    var aTrack = GetPieceAt<Track>(a);

    if (aTrack != null)
    {
      if (aTrack.Connected(direction))
      {
        return false;
      }

      if (aTrack.type != TrackType.Partial)
      {
        return false;
      }
    }

    var bTrack = GetPieceAt<Track>(b);

    if (bTrack != null && bTrack.type != TrackType.Partial)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// A cell is blocked when a Blocking piece is on it or it has no floor.
  /// </summary>
  public bool IsBlocked(Vector2i p)
  {
    foreach (var piece in pieces)
    {
      if (piece.position == p && piece.Blocking)
      {
        return true;
      }
    }

    return !IsValid(p);
  }

  public bool IsConnected(Vector2i a, Vector2i b)
  {
    Track track = GetPieceAt<Track>(a);
    if (!track)
    {
      return false;
    }

    var direction = b - a;
    return track.Connected(direction);
  }

  /// <summary>
  /// Empty means no piece of any kind and a floor present.
  /// </summary>
  public bool IsEmpty(Vector2i p)
  {
    foreach (var piece in pieces)
    {
      if (piece.position == p)
      {
        return false;
      }
    }

    return IsValid(p);
  }

  public bool IsValid(Vector2i p)
  {
    return tiles.Contains(p);
  }

  /// <summary>
  /// Walks out from the track at end along each of its connections, following each track's other
  /// connection. A walk ends at start, at a missing or partial track, or after maxLength steps. On
  /// success it returns the cells from start back to end, excluding start and including end; when
  /// start is next to end that is just end. Returns null when either cell lacks track or no route
  /// is found.
  /// </summary>
  public IEnumerable<Vector2i> FindPath(Vector2i start, Vector2i end, int maxLength = 1000)
  {
    var head = GetPieceAt<Track>(end);

    if (!head)
    {
      return null;
    }

    var tail = GetPieceAt<Track>(start);

    if (!tail)
    {
      return null;
    }

    foreach (Vector2i initialDirection in head.Connections)
    {
      Vector2i position = end;
      Vector2i direction = initialDirection;

      for (int i = 0; i < maxLength; i += 1)
      {
        position += direction;

        if (position == start)
        {
          return WalkTrack(position, -direction, i + 1);
        }

        head = GetPieceAt<Track>(position);

        if (!head || head.type == TrackType.Partial)
        {
          break;
        }

        direction = head.GetOtherConnection(-direction);
      }
    }

    return null;
  }

  /// <summary>
  /// An iterator, so the cells are computed only as the result is enumerated, using the pieces
  /// present at that moment; it stops early at a cell with no track.
  /// </summary>
  private IEnumerable<Vector2i> WalkTrack(Vector2i position, Vector2i direction, int length)
  {
    for (int i = 0; i < length; i += 1)
    {
      position += direction;
      yield return position;

      Track track = GetPieceAt<Track>(position);

      if (!track)
      {
        break;
      }

      direction = track.GetOtherConnection(-direction);
    }
  }

  /// <summary>
  /// Encodes the player's track as a short string. It starts at the first train's path origin and
  /// moves straight for up to five cells to get past the locked track ahead. It then follows
  /// unlocked track, recording each cell's exit direction. Wormholes jump past their twin and
  /// crossings are stepped over in the current direction. Locked or missing track ends the walk,
  /// which takes 1000 steps at most.
  /// </summary>
  public string GetSolution()
  {
    Simulator simulator = GetComponent<Simulator>();
    Train locomotive = simulator.Trains[0];

    if (locomotive.path == null)
    {
      return null;
    }

    Vector2i position = locomotive.path.GetPosition(0.0f);
    Vector2i direction = locomotive.path.GetDirection(0.0f);

    for (int i = 0; i < 5; i++)
    {
      position += direction;
      var track = GetPieceAt<Track>(position);

      if (!track.locked)
      {
        break;
      }
    }

    var directions = new List<Vector2i>();
    for (int i = 0; i < 1000; i++)
    {
      var track = GetPieceAt<Track>(position);

      if (!track)
      {
        Wormhole wormhole = GetPieceAt<Wormhole>(position);

        if (!wormhole)
        {
          break;
        }

        position = wormhole.Twin.position + direction;
        track = GetPieceAt<Track>(position);
        if (!track)
          break;
      }

      if (track.type == TrackType.Crossing)
      {
        position += direction;
        track = GetPieceAt<Track>(position);
      }

      if (track == null || track.locked)
      {
        break;
      }

      direction = track.GetOtherConnection(-direction);
      directions.Add(direction);
      position += direction;
    }

    // Byte 0 holds one less than the number of recorded directions, so the last direction is not
    // stored. Later bytes pack four directions each, two bits apiece, from the low bits up: 1 for
    // x = 1, 2 for y = -1, 3 for y = 1, 0 otherwise. Example: five recorded directions give count
    // 4 and one data byte; right, right, y = 1, x = -1 pack to 1 + 4 + 48 + 0 = 53.
    var directionsCount = directions.Count - 1;
    var byteCount = (int)Mathf.Ceil(directionsCount / 4.0F);
    var bits = new byte[byteCount + 1];
    bits[0] = (byte)directionsCount;
    for (int i = 0; i < byteCount; i++)
    {
      byte bitsByte = 0;
      for (int j = 0; j < 4; j += 1)
      {
        int index = i * 4 + j;
        if (index >= directionsCount)
        {
          break;
        }

        direction = directions[index];
        int value = 0;

        if (direction.x == 1)
        {
          value = 1;
        }
        else if (direction.y == -1)
        {
          value = 2;
        }
        else if (direction.y == 1)
        {
          value = 3;
        }

        value <<= (j * 2);
        bitsByte |= (byte)value;
      }
      bits[i + 1] = bitsByte;
    }

    // Standard Base64 with '=' swapped for ':' and '+' for '-'; LoadSolution undoes both swaps.
    var solution = Convert.ToBase64String(bits);
    solution = solution.Replace('=', ':');
    solution = solution.Replace('+', '-');
    return solution;
  }

  /// <summary>
  /// Replays a GetSolution string. It resets unlocked track, starts two cells ahead of the
  /// locomotive, and reads each two-bit value in the order GetSolution packed them, calling Connect
  /// and stepping forward. Landing on a wormhole moves past its twin, and landing on a crossing
  /// connects once more to pass through it.
  /// </summary>
  public void LoadSolution(string solution)
  {
    ResetChanges();

    solution = solution.Replace(':', '=');
    solution = solution.Replace('-', '+');
    var bits = Convert.FromBase64String(solution);
    var directionsCount = bits[0];

    var locomotive = GetPiece<Locomotive>();
    Vector2i position = locomotive.position;
    Vector2i direction = locomotive.direction;

    position += direction * 2;

    for (int i = 0; i < directionsCount; i += 1)
    {
      var bitsIndex = i / 4;
      var bitsOffset = i - bitsIndex * 4;
      // Masking with 0b11 keeps the value between 0 and 3, so the default case is never reached.
      var value = (bits[bitsIndex + 1] >> (bitsOffset * 2)) & 0b11;
      switch (value)
      {
        case 0:
          direction = Vector2i.left;
          break;
        case 1:
          direction = Vector2i.right;
          break;
        case 2:
          direction = Vector2i.up;
          break;
        case 3:
          direction = Vector2i.down;
          break;

        default:
          Debug.LogError("Error loading solution: maths is broken?");
          return;
      }

      Connect(position, direction);
      position += direction;

      var track = GetPieceAt<Track>(position);
      if (!track)
      {
        Wormhole wormhole = GetPieceAt<Wormhole>(position);
        if (wormhole)
        {
          position = wormhole.Twin.position + direction;
          track = GetPieceAt<Track>(position);
        }
      }

      if (track && track.type == TrackType.Crossing)
      {
        Connect(position, direction);
        position += direction;
      }
    }
  }

  public void Add(Piece piece)
  {
    pieces.Add(piece);
  }

  /// <summary>
  /// The piece leaves the list at once, so queries ignore it even while a delayed destroy keeps the
  /// object alive; in that case its first child is hidden so it vanishes from view straight away.
  /// </summary>
  public void Remove(Piece piece, float delay = 0f)
  {
    pieces.Remove(piece);

    if (delay > 0f)
    {
      if (piece.gameObject.transform.childCount != 0)
      {
        Transform child = piece.gameObject.transform.GetChild(0);
        child.gameObject.SetActive(false);
      }

      Destroy(piece.gameObject, delay);
    }
    else
    {
      Destroy(piece.gameObject);
    }
  }

  /// <summary>
  /// Clears the track at position and cuts each unlocked neighbor it links to. A neighboring stub
  /// is removed, and a full neighbor becomes a stub along its other connection, away from position;
  /// locked neighbors stay. Pieces are deactivated before Remove because Destroy only takes effect
  /// at the end of the frame. Nothing here is logged for undo.
  /// </summary>
  public void RemoveAllTrackOverlapping(Vector2i position)
  {
    var piece = GetPieceAt<Track>(position);
    if (piece)
    {
      Vector2i[] connections = piece.Connections;

      foreach (Vector2i direction in connections)
      {
        Track trackOverlapped = GetPieceAt<Track>(position + direction);

        if (!trackOverlapped)
        {
          continue;
        }

        if (trackOverlapped.locked)
        {
          continue;
        }

        if (trackOverlapped.type == TrackType.Partial)
        {
          trackOverlapped.gameObject.SetActive(false);
          Remove(trackOverlapped);
        }
        else
        {
          var directionInsidePosition = trackOverlapped.GetOtherConnection(-direction);
          trackOverlapped.gameObject.SetActive(false);
          Remove(trackOverlapped);
          AddPartialTrack(position + direction, directionInsidePosition);
        }
      }

      Remove(piece);
    }
  }

  /// <summary>
  /// Runs in Setup, so saved or generated track never overlaps a secret obstacle's cell.
  /// </summary>
  private void RemoveAllTrackOverlappingSecretObstacles()
  {
    var obstacles = GetPieces<SecretObstacle>();

    foreach (var obstacle in obstacles)
    {
      RemoveAllTrackOverlapping(obstacle.position);
    }

    CalculateIfCanResetChanges();
  }

  /// <summary>
  /// Obstacles flagged flipWhenSlantedRight are mirrored on x for a non-Left slant and get unit
  /// scale otherwise. Their collider transforms, including the obstacle's own if it carries a
  /// collider, get the same scale.
  /// </summary>
  private void FlipObstaclesToMatchSlant()
  {
    Vector3 scale = slant != LevelSlant.Left ? new Vector3(-1, 1, 1) : Vector3.one;

    foreach (var obstacle in GetPieces<Obstacle>())
    {
      if (obstacle.flipWhenSlantedRight)
      {
        obstacle.transform.localScale = scale;
        foreach (var collider in obstacle.GetComponentsInChildren<Collider>())
        {
          collider.transform.localScale = scale;
        }
      }
    }
  }

  /// <summary>
  /// Only unlocked tracks other than stubs count, so generated partial stubs alone never allow a
  /// reset.
  /// </summary>
  private void CalculateIfCanResetChanges()
  {
    canResetChanges = false;

    foreach (var track in GetPieces<Track>())
    {
      if (!track.locked && track.type != TrackType.Partial)
      {
        canResetChanges = true;
        return;
      }
    }
  }

  public bool CanResetChanges()
  {
    return canResetChanges;
  }

  /// <summary>
  /// Removes every unlocked piece, logging tracks as removals, then regenerates stubs at open ends
  /// and logs them as additions. Everything is committed as one undo group, so a reset can itself
  /// be undone, and entries still pending from earlier edits join that group. The level's saved
  /// progress is deleted.
  /// </summary>
  public void ResetChanges()
  {
    if (!CanResetChanges())
    {
      return;
    }

    var unlockedPieces = new List<Piece>();
    foreach (var piece in pieces)
    {
      if (!piece.locked)
      {
        unlockedPieces.Add(piece);
      }
    }

    foreach (var piece in unlockedPieces)
    {
      if (piece is Track)
      {
        var track = piece as Track;
        PushUndo(PieceAction.Removed, track.type, track.position, track.direction);
      }
      Remove(piece);
    }

    var addedTracks = CreatePartialTracks();

    foreach (var track in addedTracks)
    {
      PushUndo(PieceAction.Added, track.type, track.position, track.direction);
    }

    PushUndoGroup();

    UpdateWormholeTracks();
    UpdatePlatforms();
    DeleteProgress();
    canResetChanges = false;

    onReset.Invoke();
  }

  /// <summary>
  /// Stores every unlocked track, stubs included, with its type, direction and position, under the
  /// level hash and a UTC timestamp, then asks Progress to save.
  /// </summary>
  public void SaveProgress()
  {
    var state = new LevelState();
    state.id = progress.State.id;
    state.modified = DateTime.UtcNow;

    foreach (var track in GetPieces<Track>())
    {
      if (track.locked)
      {
        continue;
      }

      state.tracks.Add(new SavedTrack(track.type, track.direction, track.position));
    }

    progress.SetLevel(hash, state);
    progress.Save();
  }

  private void LoadProgress()
  {
    Import(progress.GetLevel(hash));
    CalculateIfCanResetChanges();
  }

  /// <summary>
  /// Returns false when there is no saved state or when its id appears in the progress state's
  /// ignored list; otherwise it re-creates every saved track.
  /// </summary>
  private bool Import(LevelState state)
  {
    if (state != null)
    {
      if (progress.State.ignored.IndexOf(state.id) != -1)
      {
        return false;
      }

      foreach (var track in state.tracks)
      {
        AddSavedTrack(track);
      }

      return true;
    }

    return false;
  }

  /// <summary>
  /// Only curved, partial and straight types have prefabs here; any other type, crossings included,
  /// creates nothing and returns null.
  /// </summary>
  private Track AddSavedTrack(SavedTrack track)
  {
    Track piece;

    switch (track.type)
    {
      case TrackType.Curved:
        piece = curvedTrack;
        break;
      case TrackType.Partial:
        piece = partialTrack;
        break;
      case TrackType.Straight:
        piece = straightTrack;
        break;
      default:
        piece = null;
        break;
    }

    if (piece)
    {
      return AddPiece(piece, track.position, track.direction);
    }

    return null;
  }

  /// <summary>
  /// Removes the first track found at the position, whatever its type or direction.
  /// </summary>
  private bool RemoveSavedTrack(SavedTrack track)
  {
    var piece = GetPieceAt<Track>(track.position);

    if (!piece)
    {
      return false;
    }

    Remove(piece);
    return true;
  }

  public void DeleteProgress()
  {
    progress.DeleteLevel(hash);
  }

  /// <summary>
  /// Example: the 16-byte digest becomes 32 lowercase hex characters, two per byte.
  /// </summary>
  private string CalculateHash()
  {
    using (MD5 md5 = MD5.Create())
    {
      byte[] bytes = Encoding.Default.GetBytes(puzzleScript);
      byte[] hash = md5.ComputeHash(bytes);

      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < hash.Length; i++)
      {
        sb.Append(hash[i].ToString("x2"));
      }
      return sb.ToString();
    }
  }

  /// <summary>
  /// Needs at least one committed group before the head; pending entries alone cannot be undone.
  /// </summary>
  public bool CanUndo()
  {
    return undoEntries.Count > 0 && currentUndoGroupIndex > 0;
  }

  public void Undo()
  {
    if (!CanUndo())
    {
      return;
    }

    // Pending entries are undone first. They are committed as a group past the head without moving
    // it, so Redo can reapply them; otherwise the head steps back one group. Example: groups [3,
    // 2], head 2, nothing pending: entries 4 then 3 are undone and the head becomes 1.
    int entryCount = currentUndoEntriesCount;
    currentUndoEntriesCount = 0;

    if (entryCount == 0)
    {
      entryCount = undoGroups[currentUndoGroupIndex - 1];
      currentUndoGroupIndex -= 1;
    }
    else
    {
      undoGroups.Add(entryCount);
    }

    var startIndex = 0;

    for (int i = 0; i < currentUndoGroupIndex; i += 1)
    {
      startIndex += undoGroups[i];
    }

    var endIndex = startIndex + entryCount;

    for (int i = 0; i < entryCount; i += 1)
    {
      UndoEntry(undoEntries[endIndex - i - 1]);
    }

    CalculateIfCanResetChanges();
    UpdateWormholeTracks();
    UpdatePlatforms();

    onUndo.Invoke();
  }

  public bool CanRedo()
  {
    return currentUndoGroupIndex < undoGroups.Count;
  }

  /// <summary>
  /// Reapplies the group at the head in its original order, starting after all earlier groups'
  /// entries, then moves the head forward.
  /// </summary>
  public void Redo()
  {
    if (!CanRedo())
    {
      return;
    }

    var startIndex = 0;

    for (int i = 0; i < currentUndoGroupIndex; i += 1)
    {
      startIndex += undoGroups[i];
    }

    var entryCount = undoGroups[currentUndoGroupIndex];

    for (int i = 0; i < entryCount; i += 1)
    {
      RedoEntry(undoEntries[startIndex + i]);
    }

    currentUndoGroupIndex += 1;

    CalculateIfCanResetChanges();
    UpdateWormholeTracks();
    UpdatePlatforms();

    onRedo.Invoke();
  }

  /// <summary>
  /// Closes the pending batch as a new group; it returns false when nothing is pending, so an
  /// action that changed nothing adds no group.
  /// </summary>
  public bool PushUndoGroup()
  {
    if (currentUndoEntriesCount == 0)
    {
      return false;
    }

    undoGroups.Add(currentUndoEntriesCount);
    currentUndoEntriesCount = 0;
    currentUndoGroupIndex += 1;
    return true;
  }

  public bool CouldPushUndoGroup()
  {
    return currentUndoEntriesCount != 0;
  }

  /// <summary>
  /// Redo history is discarded first. A new entry that is the opposite of a pending one, with the
  /// same track type, position and direction, cancels that entry instead of being added. Example:
  /// adding a stub and then removing the same stub in one batch leaves no entries.
  /// </summary>
  private void PushUndo(PieceAction action, TrackType type, Vector2i position, Vector2i direction)
  {
    TrimUndoHistoryAfterHead();

    for (var i = 0; i < currentUndoEntriesCount; i += 1)
    {
      var entryIndex = undoEntries.Count - i - 1;
      var entry = undoEntries[entryIndex];

      if (entry.action != action &&
          entry.track.type == type &&
          entry.track.position == position &&
          entry.track.direction == direction)
      {
        undoEntries.RemoveAt(entryIndex);
        currentUndoEntriesCount -= 1;
        return;
      }
    }

    undoEntries.Add(new TrackUndoEntry(action, new SavedTrack(type, direction, position)));
    currentUndoEntriesCount += 1;
  }

  /// <summary>
  /// Drops the groups past the head and their entries. Those entries are the last in undoEntries,
  /// because new entries are only appended after this trim.
  /// </summary>
  private void TrimUndoHistoryAfterHead()
  {
    var groupCount = undoGroups.Count - currentUndoGroupIndex;

    if (groupCount > 0)
    {
      var removeEntries = 0;

      for (var i = 0; i < groupCount; i += 1)
      {
        var entries = undoGroups[undoGroups.Count - i - 1];
        removeEntries += entries;
      }

      undoGroups.RemoveRange(undoGroups.Count - groupCount, groupCount);

      if (removeEntries > 0)
      {
        undoEntries.RemoveRange(undoEntries.Count - removeEntries, removeEntries);
      }
    }
  }

  /// <summary>
  /// Undoing an addition removes the track at its cell; undoing a removal re-creates it from the
  /// saved type, position and direction.
  /// </summary>
  private void UndoEntry(TrackUndoEntry entry)
  {
    switch (entry.action)
    {
      case PieceAction.Added:
        RemoveSavedTrack(entry.track);
        break;
      case PieceAction.Removed:
        AddSavedTrack(entry.track);
        break;
    }
  }

  private void RedoEntry(TrackUndoEntry entry)
  {
    switch (entry.action)
    {
      case PieceAction.Added:
        AddSavedTrack(entry.track);
        break;
      case PieceAction.Removed:
        RemoveSavedTrack(entry.track);
        break;
    }
  }

  /// <summary>
  /// Clears history and pending entries; the pieces on the board stay as they are.
  /// </summary>
  public void ClearUndoHistory()
  {
    undoEntries.Clear();
    undoGroups.Clear();
    currentUndoEntriesCount = 0;
    currentUndoGroupIndex = 0;
  }
}
