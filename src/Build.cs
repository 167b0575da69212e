using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(Level))]
public class Build : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public GameObject activeTileIndicator;
	public Material activeTileIndicatorMaterial;
	[Range(0f, 1f)]
	public float activeTileIndicatorHoverAlpha;
	[Range(0f, 1f)]
	public float activeTileIndicatorDownAlpha;
	public float activeTileIndicatorFadeDuration;
	public float pushUndoGroupIfIdleDelay;

	AutoSizeCamera autoSize;
	Level level;
	Squasher squasher;

	BuildMode mode;
	BuildMode normalBuildMode;

	bool down;

	// Whether the finger has moved away from the starting position since the finger went down, or whether there has been a hard change of direction
	bool moved;
	// Whether the current drag has drawn any tracks
	bool hasDrawn;

	int pointerId;

	// When the finger went down, and where it was when it went down.
	float touchStartTime;
	Vector2i touchStarted;

	// The piece that will be targeted when the next track is built
	Vector2i activeTrack;

	// Used to track the mouse or touch position relative to where the pointer went down
	Vector3 offset;
	Vector2 touchStartScreenPosition;
	Vector2 lastScreenPosition;
	Vector3 lastWorldPosition;
	Vector3 thisFrameMouseWorldPosition;

	// The direction that was last dragged, and the position that was being targeted when the finger
	// last moved. Used to continue a line if the finger stands still or in a new direction after the last move.
	Vector2i lastDragDirection;
	float lastMoveTime;
	Vector3 lastStillWorldPosition;

	// The time, position and direction of the last removal of a track (used to prevent accidentally reconnected a removed track).
	float lastDeletion;
	Vector2i lastDeletionPosition;
	Vector2i lastDeletionDirection;

	// Used to store a line that just went into a crossing. If the line turns back
	// off the crossing, the connection is undone and any removed connection is restored.
	Vector2i joinedTo;
	Vector2i joinedFrom;
	Vector2i joinDeleted;

	// Stores whether this build is currently drawing.
	public bool Building { get { return mode != BuildMode.None; } }

	// Checks whether the user's finger is down right now
	public bool FingerIsDown { get { return down; } }

	// Gets the currently selected tile
	public Vector2i ActiveTrack { get { return activeTrack; } }

	int _Alpha;

	void OnEnable()
	{
		down = false;

		// Cache the ID of the Alpha material property
		_Alpha = Shader.PropertyToID("_Alpha");

		if (Input.mousePresent)
		{
			// Make the indicator visible
			activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorHoverAlpha);
		}
	}

	void OnDisable()
	{
		if (Input.mousePresent)
		{
			// Restore the indicator's full alpha
			StopCoroutine("FadeActiveTileIndicator");
			activeTileIndicatorMaterial.SetFloat(_Alpha, 1f);
		}
	}

	// Cache components
	void Start()
	{
		autoSize = FindObjectOfType<AutoSizeCamera>();
		level = GetComponent<Level>();
		mode = BuildMode.None;
		offset = Vector3.zero;
		squasher = GetComponent<Squasher>();

		HideActiveTileIndicator();
		normalBuildMode = BuildMode.Detect;
	}

	// Called every frame
	void Update()
	{
		if (mode != BuildMode.None)
		{
			// When dragging, two fingers allows blind scrolling (without deselecting the current tile)
			if (Input.touchCount > 1 && !moved)
			{
				mode = BuildMode.None;
				HideActiveTileIndicator();
				autoSize.StartLateDrag();
			}
			else
			{
				var track = GetTrack(activeTrack);
				// If the indicator is on a straight, and has reached the edge of the screen, start dragging the view
				if (track && track.type == TrackType.Partial)
				{
					var lead = lastDragDirection;
					// The distance along the lead of the indicator position
					var leadDist = 0.5f;
					// If the indicator is in the same direction as the lead, or the track could continue, extend the distance
					// of the indicator position
					if (lead == track.direction || level.CouldConnect(activeTrack, activeTrack + lead))
					{
						leadDist = 1.5f;
					}
					var side = lead.Rotate(1);
					// Checks the position of the left side of the indicator
					var sidePos = track.position.ToVector3() + lead.ToVector3() * leadDist + side.ToVector3() * 0.5f;
					var screen = Camera.main.WorldToScreenPoint(level.container.TransformPoint(sidePos));
					if (screen.x >= 0 && screen.y >= 0 && screen.x < Screen.width && screen.y < Screen.height)
					{
						// Checks the other side
						sidePos = track.position.ToVector3() + lead.ToVector3() * leadDist - side.ToVector3() * 0.5f;
						screen = Camera.main.WorldToScreenPoint(level.container.TransformPoint(sidePos));
						if (screen.x >= 0 && screen.y >= 0 && screen.x < Screen.width && screen.y < Screen.height)
						{
							return;
						}
					}
					// Calculate the direction to move in - the lead direction in camera space
					var dir = level.container.TransformVector(lead.ToVector3());
					var scrollDirection = (Vector2)Camera.main.worldToCameraMatrix.MultiplyVector(dir);
					scrollDirection.Normalize();
					// Scroll the camera
					var diagonal = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
					autoSize.Offset += scrollDirection * Time.unscaledDeltaTime * autoSize.Scale * diagonal * 0.1f;
					UpdateDrawing(ScreenToLevel(lastScreenPosition));
				}
			}
		}
		else
		{
			var track = GetTrack(activeTrack);
			// The direction the search travelled into a locked track, if it stopped at one
			var lockedDirection = new Vector2i();
			// Valid targets are non-straight tracks
			if (track == null || track.type != TrackType.Partial)
			{
				// Find the locomotive
				var locomotive = level.GetPiece<Locomotive>();
				var lead = locomotive.direction;
				// Start from the piece after the first
				activeTrack = locomotive.position + lead + lead;
				// Search 1000 tiles to find a suitable target
				for (var i = 0; i < 1000; i++)
				{
					track = GetTrack(activeTrack);
					// If there's no track at this position, check whether a wormhole exists
					if (!track)
					{
						var wormhole = level.GetPieceAt<Wormhole>(activeTrack);
						if (!wormhole)
						{
							// If not then stop
							break;
						}
						// If there is a wormhole, then move the track to one past the twin of the wormhole
						activeTrack = wormhole.Twin.position + lead;
						track = GetTrack(activeTrack);
						if (!track)
						{
							// The connection was open, stop here
							break;
						}
					}
					// If it's a crossing, move one further along the lead (NOT connected)
					if (track.type == TrackType.Crossing)
					{
						activeTrack += lead;
						track = GetTrack(activeTrack);
						if (!track)
						{
							// The connection was open, stop here
							break;
						}
					}
					// If it's a straight, the search is over
					if (track.type == TrackType.Partial)
					{
						break;
					}
					// If it's locked, stop.
					if (track.locked)
					{
						lockedDirection = lead;
						break;
					}
					// Continue ahead
					lead = track.GetOtherConnection(-lead);
					activeTrack += lead;
				}
			}
			var horizontal = Input.GetAxis("Horizontal");
			var vertical = Input.GetAxis("Vertical");
			if (Input.GetButtonDown("Horizontal"))
			{
				vertical = 0f;
			}
			if (Input.GetButtonDown("Vertical"))
			{
				horizontal = 0f;
			}
			if (Time.realtimeSinceStartup - lastMoveTime < 0.1f && !Input.GetButtonDown("Horizontal") && !Input.GetButtonDown("Vertical"))
			{
				horizontal = 0f;
				vertical = 0f;
			}
			var dir = new Vector2i();
			if (horizontal < -0.5)
			{
				dir.x = -1;
			}
			else if (horizontal > 0.5)
			{
				dir.x = 1;
			}
			if (vertical < -0.5)
			{
				dir.y = -1;
			}
			else if (vertical > 0.5)
			{
				dir.y = 1;
			}
			if (dir != Vector2i.zero)
			{
				var angle = Mathf.RoundToInt(level.transform.eulerAngles.y / 90f);
				dir = dir.Rotate(angle);
				lastMoveTime = Time.realtimeSinceStartup;
				// If the search stopped at a locked track, step back off it and remove the connection
				// leading onto it when moving back or along that connection
				if (lockedDirection != Vector2i.zero)
				{
					activeTrack -= lockedDirection;
					track = GetTrack(activeTrack);
					var otherConnection = track.GetOtherConnection(lockedDirection);
					if (dir == -lockedDirection || dir == otherConnection)
					{
						level.Disconnect(activeTrack, otherConnection);
						activeTrack += otherConnection;
						lastDeletion = Time.realtimeSinceStartup;
						lastDeletionDirection = otherConnection;
					}
				}
				else
				{
					// Otherwise move one position just like a normal drag
					UpdateDrawingTowards(activeTrack + dir);
					if (level.PushUndoGroup())
					{
						level.SaveProgress();
					}
					track = GetTrack(activeTrack);
					// If the selection ended on a track that is neither a straight nor a crossing,
					// delay the next keyboard move
					if (track && track.type != TrackType.Partial && track.type != TrackType.Crossing)
					{
						lastMoveTime += 0.5f;
					}
					mode = BuildMode.None;
				}
			}
			// Show the indicator under the mouse when it isn't pressed
			if (Input.mousePresent && !Input.GetMouseButton(0))
			{
				var position = Vector2i.FromVector3(ScreenToLevel(Input.mousePosition));
				if (GetTrack(position))
				{
					MoveActiveTileIndicatorTo(position);
				}
				else
				{
					HideActiveTileIndicator();
				}
			}
		}
	}

	// Disable the squasher when dragging (it gets annoyingly draggy)
	public void OnBeginDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		if (eventData.pointerId != pointerId || mode == BuildMode.None)
		{
			return;
		}

		squasher.enabled = false;
	}

	// Move the indicator and draw tracks
	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		if (eventData.pointerId != pointerId || mode == BuildMode.None)
		{
			return;
		}

		lastScreenPosition = eventData.position;
		thisFrameMouseWorldPosition = ScreenToLevel(eventData.position);
		UpdateDrawing(thisFrameMouseWorldPosition);
	}

	// The end of a drag is handled in OnPointerUp
	public void OnEndDrag(PointerEventData eventData)
	{
	}

	// When the finger goes down on a piece, start selecting that piece
	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		// Ignore other pointers
		if (down)
		{
			return;
		}
		down = true;
		hasDrawn = false;
		pointerId = eventData.pointerId;

		lastScreenPosition = eventData.pressPosition;
		touchStartScreenPosition = lastScreenPosition;
		var position = ScreenToLevel(eventData.pressPosition);
		var tile = Vector2i.FromVector3(position);
		var track = GetTrack(tile);
		lastWorldPosition = position;
		lastDragDirection = new Vector2i();

		lastDeletionDirection = new Vector2i();
		lastDeletionPosition = new Vector2i();
		joinedTo = new Vector2i(1000, 1000);
		joinedFrom = new Vector2i(1000, 1000);
		joinDeleted = new Vector2i();

		touchStarted = tile;
		touchStartTime = Time.realtimeSinceStartup;

		var valid = false;
		// When pressing down with a mouse, don't set the offset, since the
		// indicator doesn't seem to jitter with a mouse. Only set the offset
		// when pressing down with a touch.
		if (Input.touchCount == 0)
		{
			offset = Vector3.zero;
			if (track)
			{
				valid = true;
			}
		}
		else if (track != null)
		{
			offset = position - tile.ToVector3();
			valid = true;
		}

		// Wormholes can be selected too
		var wormhole = level.GetPieceAt<Wormhole>(tile);
		if (wormhole)
		{
			valid = true;
		}

		if ((track == null && wormhole == null) || (track != null && track.type != TrackType.Partial && Input.touchCount != 0))
		{
			// If the user's not pressing on a straight itself, then fix
			// being "between two notches" using the function below
			var checkDiagonals = (track == null && wormhole == null);
			var closestPartial = GetClosestTrack(position, tile, checkDiagonals, TrackType.Partial);
			if (closestPartial)
			{
				if (closestPartial.direction != tile - closestPartial.position)
				{
					// Found a straight - use that instead
					track = closestPartial;
					tile = track.position;
					touchStarted = tile;
					offset = Vector3.zero;
					valid = true;
					wormhole = null;
				}
			}
			else if (track == null && wormhole == null)
			{
				// Fix for some tiles not working when clicked between two notches
				var closest = GetClosestTrack(position, tile, false);
				if (closest)
				{
					// Exactly the same as above, but offset by a closish track
					track = closest;
					tile = track.position;
					touchStarted = tile;
					offset = position - closest.position.ToVector3();
					valid = true;
					wormhole = null;
				}
			}
		}

		activeTrack = tile;

		if (valid)
		{
			// Choose a build mode based on the selected item
			if (wormhole)
			{
				mode = BuildMode.RemovingFromMiddle;
			}
			else if (track == null || track.type == TrackType.Partial)
			{
				mode = normalBuildMode;
			}
			else if (track.type == TrackType.Crossing)
			{
				mode = BuildMode.RemovingFromMiddle;
			}
			else if (track.locked)
			{
				// Search along each connection for a nearby unlocked track to start from
				var p = activeTrack;
				var dir = new Vector2i();
				foreach (var connection in track.Connections)
				{
					p = activeTrack;
					dir = connection;
					for (var i = 0; i < 5; i++)
					{
						p += dir;
						var nearbyTrack = GetTrack(p);
						if (!nearbyTrack)
						{
							break;
						}
						if (!nearbyTrack.locked)
						{
							activeTrack = p;
							track = nearbyTrack;
							break;
						}
					}
					if (!track.locked)
					{
						break;
					}
				}
				if (track.type == TrackType.Partial)
				{
					mode = BuildMode.Detect;
				}
				else
				{
					mode = BuildMode.RemovingFromMiddle;
				}
			}
			else
			{
				mode = BuildMode.RemovingFromMiddle;
			}
			autoSize.StopMovement();
			autoSize.interactable = false;
			moved = false;

			StartCoroutine("ShowActiveTileIndicatorIfNotSquashing");
			if (Input.mousePresent)
			{
				StopCoroutine("FadeActiveTileIndicator");
				activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorDownAlpha);
			}
		}
		else
		{
			mode = BuildMode.None;
			HideActiveTileIndicator();
		}
	}

	IEnumerator ShowActiveTileIndicatorIfNotSquashing()
	{
		// Only move the indicator after the squasher gets done adjusting the size
		// (if need be), otherwise it appears to jump back to where it was.
		yield return new WaitForEndOfFrame();
		if (!squasher.IsSquashing)
		{
			MoveActiveTileIndicatorTo(activeTrack);
		}
	}

	// Finalise the drawing/erasing of tracks
	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		// Check for other pointers
		if (!down || eventData.pointerId != pointerId)
		{
			return;
		}

		// A short press that moved slightly without drawing draws one step in the moved direction
		if (!moved && Time.realtimeSinceStartup - touchStartTime < 0.75f && mode != BuildMode.None)
		{
			Vector3 dist = eventData.position - touchStartScreenPosition;
			var threshold = 0.03 * Screen.dpi;
			if (dist.sqrMagnitude > threshold * threshold)
			{
				dist = ScreenToLevel(eventData.position) - ScreenToLevel(touchStartScreenPosition);
				UpdateDrawingTo(activeTrack + GetClosestDirection(dist));
			}
		}

		// Checks and disconnects dud straight connections
		var activeStraight = GetTrack(activeTrack);
		if (activeStraight != null && activeStraight.type == TrackType.Partial)
		{
			var forward = GetTrack(activeTrack + activeStraight.direction);
			if (forward == null)
			{
				var wormhole = level.GetPieceAt<Wormhole>(activeTrack + activeStraight.direction);
				if (wormhole != null)
				{
					var track = GetTrack(wormhole.Twin.position + activeStraight.direction);
					if (track != null && track.type == TrackType.Partial)
					{
						level.Disconnect(activeTrack, activeStraight.direction);
					}
				}
			}
			else if (forward.type == TrackType.Partial)
			{
				level.Disconnect(activeTrack, activeStraight.direction);
			}
			else if (forward.type == TrackType.Crossing)
			{
				var track = GetTrack(forward.position + activeStraight.direction);
				if (track != null && track.type == TrackType.Partial)
				{
					level.Disconnect(forward.position, activeStraight.direction);
					level.Disconnect(forward.position, -activeStraight.direction);
				}
			}
		}

		down = false;

		mode = BuildMode.None;
		StopCoroutine("ShowActiveTileIndicatorIfNotSquashing");
		HideActiveTileIndicator();
		if (Input.mousePresent)
		{
			StartCoroutine("FadeActiveTileIndicator");
		}

		autoSize.interactable = true;
		squasher.enabled = true;

		StopCoroutine("PushUndoGroupIfIdle");
		if (level.PushUndoGroup())
		{
			level.SaveProgress();
		}
	}

	// Gets the track at the given position
	public Track GetTrack(Vector2i p)
	{
		return level.GetPieceAt<Track>(p);
	}

	// Finds the closest neighbouring track (of the type if given) to the given tile coordinates within 0.3 inches on screen
	// Checks diagonals if asked to
	Track GetClosestTrack(Vector3 position, Vector2i tile, bool checkDiagonals, TrackType? type = null)
	{
		Track result = null;
		var p = new Vector2i();
		var resDist = 10000f;
		for (var xo = -1; xo <= 1; xo++)
		{
			for (var yo = -1; yo <= 1; yo++)
			{
				if (xo == 0 && yo == 0)
				{
					continue;
				}
				if (!checkDiagonals && xo != 0 && yo != 0)
				{
					continue;
				}
				p.x = tile.x + xo;
				p.y = tile.y + yo;
				var track = GetTrack(p);
				if (track != null)
				{
					// Checks both the type of track (if given) and
					// the distance between the point the user pressed down
					// and the point between the two tiles.
					if (!type.HasValue || track.type == type.Value)
					{
						var x = (position.x - p.x) * xo;
						var y = (-position.z - p.y) * yo;
						var dist = x * x + y * y;
						if (dist < resDist)
						{
							var dir = tile - track.position;
							var mpos = track.position.ToVector3() + dir.ToVector3() * 0.5f;
							// The down position has to coincide with the position of the track between
							// the two tiles only where the two tiles are in line with one another.
							if (dir.x == 0)
							{
								mpos.x = position.x;
							}
							else if (dir.y == 0)
							{
								mpos.z = position.z;
							}
							var screenDist = LevelToScreen(position) - LevelToScreen(mpos);
							// Convert distance to inches from pixels
							var inches = screenDist.magnitude / Screen.dpi;
							if (inches < 0.3f)
							{
								resDist = dist;
								result = track;
							}
						}
					}
				}
			}
		}
		return result;
	}

	void UpdateDrawing(Vector3 mousePosition)
	{
		// Moving on from a wormhole
		if (mode == BuildMode.DraggingElsewhere)
		{
			UpdateDraggingElsewhere(mousePosition);
			if (mode != BuildMode.None)
			{
				if (GetTrack(activeTrack) || level.GetPieceAt<Wormhole>(activeTrack))
				{
					MoveActiveTileIndicatorTo(activeTrack);
				}
				else
				{
					HideActiveTileIndicator();
					mode = BuildMode.None;
				}
			}
			else
			{
				HideActiveTileIndicator();
			}
			return;
		}
		var position = Vector2i.FromVector3(mousePosition - offset);
		if (activeTrack == position)
		{
			// Nothing to do while the pointer stays on the active tile
			return;
		}
		moved = true;
		IEnumerable<Vector2i> altPath = null;
		var current = GetTrack(activeTrack);
		if (current != null && current.type == TrackType.Partial)
		{
			altPath = level.FindPath(activeTrack, position, 3);
		}
		if (altPath != null)
		{
			var hovering = GetTrack(position);
			if (hovering != null)
			{
				// No alternative path when hovering over a crossing
				if (hovering.type == TrackType.Crossing)
				{
					altPath = null;
				}
			}
		}
		if (mode == BuildMode.RemovingFromMiddle)
		{
			UpdateDrawingRemoveFromMiddle(mousePosition);
		}
		else
		{
			// Use Bresenham's line algorithm to find positions between discrete jumps between
			// notches
			UpdateDrawingTowards(position);
		}
		// Update indicator at the end, so it reflects the result of the drawing
		if (mode != BuildMode.None)
		{
			if (GetTrack(activeTrack) || level.GetPieceAt<Wormhole>(activeTrack))
			{
				MoveActiveTileIndicatorTo(activeTrack);

				StopCoroutine("PushUndoGroupIfIdle");
				StartCoroutine("PushUndoGroupIfIdle");
			}
			else
			{
				HideActiveTileIndicator();
				mode = BuildMode.None;
			}
		}
		else
		{
			HideActiveTileIndicator();
		}
	}

	void UpdateDraggingElsewhere(Vector3 mousePosition)
	{
		var point = mousePosition - lastWorldPosition;
		var dist = 0.6;
		var direction = GetClosestDirection(point);
		if (direction == lastDragDirection)
		{
			dist = 1;
		}
		if (point.x > -dist && point.x < dist && point.z > -dist && point.z < dist)
		{
			if (moved)
			{
				var delta = mousePosition - lastStillWorldPosition;
				if (delta.sqrMagnitude > (0.1f * 0.1f))
				{
					lastStillWorldPosition = mousePosition;
					lastMoveTime = Time.realtimeSinceStartup;
				}
				else if (Time.realtimeSinceStartup - lastMoveTime > 0.25f)
				{
					// If the user is still and away from the origin position,
					// then 'restart' to form a much more direct drawing experience
					moved = false;
					lastWorldPosition = mousePosition;
					touchStartTime = Time.realtimeSinceStartup;
					touchStartScreenPosition = LevelToScreen(mousePosition);
				}
			}
			return;
		}
		moved = true;
		lastMoveTime = Time.realtimeSinceStartup;
		lastStillWorldPosition = mousePosition;
		lastWorldPosition = mousePosition;
		UpdateDrawingTo(activeTrack + direction);
	}

	// Updates the drawing (extends the track/making a new one) to the adjacent position
	bool UpdateDrawingTo(Vector2i to)
	{
		var difference = to - activeTrack;
		if (!difference.IsCardinal())
		{
			return false;
		}
		var from = GetTrack(activeTrack);
		if (from == null)
		{
			return false;
		}
		if (from.type == TrackType.Partial)
		{
			if (difference == from.direction)
			{
				var forward = GetTrack(activeTrack + from.direction);
				if (forward != null && forward.type == TrackType.Crossing)
				{
					var pastCrossing = GetTrack(forward.position + from.direction);
					if ((pastCrossing != null && pastCrossing.type == TrackType.Partial) || mode == BuildMode.None)
					{
						level.Disconnect(forward.position, from.direction);
						level.Disconnect(forward.position, -from.direction);
						if (forward.position == touchStarted)
						{
							mode = BuildMode.RemovingFromMiddle;
							activeTrack = forward.position;
						}
						else
						{
							mode = BuildMode.None;
							HideActiveTileIndicator();
						}
						return true;
					}
					joinedTo = forward.position;
					joinedFrom = forward.position + difference;
					joinDeleted = new Vector2i();
				}
				else if (level.Disconnect(activeTrack, difference))
				{
					from = GetTrack(activeTrack + difference);
					if (from != null && from.type == TrackType.Crossing)
					{
						level.Disconnect(activeTrack + difference, difference);
					}
					lastDeletion = Time.realtimeSinceStartup;
					lastDeletionDirection = difference;
					lastDeletionPosition = activeTrack + difference;
				}
				else
				{
					return false;
				}
			}
			else
			{
				var backward = GetTrack(activeTrack + difference);
				// Right after a deletion at the start position, move on along a straight
				// instead of drawing
				if (!hasDrawn && activeTrack == touchStarted && activeTrack == lastDeletionPosition &&
				    difference == lastDeletionDirection && backward != null && backward.type == TrackType.Partial)
				{
					activeTrack += difference;
					return true;
				}
				// Detects whether a corner is being pushed, as when pushing it, the connections
				// aren't all in the direction of movement, and the line needs to be forcibly executed
				// then continued
				var otherBack = GetTrack(activeTrack + from.direction);
				if (UnityEngine.Time.realtimeSinceStartup - lastDeletion < 0.25 && from.direction != -difference && otherBack != null && otherBack.GetOtherConnection(-from.direction) == difference)
				{
					if (mode == BuildMode.Detect)
					{
						return false;
					}
					level.Disconnect(activeTrack, from.direction);
					var extraCrossing = GetTrack(otherBack.position + difference);
					if (extraCrossing != null && extraCrossing.type == TrackType.Crossing)
					{
						difference = from.direction;
					}
					else
					{
						level.Disconnect(otherBack.position, difference);
						activeTrack += from.direction;
					}
					lastDeletion = Time.realtimeSinceStartup;
					lastDeletionDirection = difference;
					lastDeletionPosition = activeTrack + difference;
				}
				else
				{
					// Prevent obvious excess
					if (difference == lastDeletionDirection && Time.realtimeSinceStartup - lastDeletion < 0.25f)
					{
						return false;
					}
					var target = activeTrack + difference;
					var wormhole = level.GetPieceAt<Wormhole>(target);
					if (wormhole != null)
					{
						target = wormhole.Twin.position + difference;
						if (target == activeTrack)
						{
							// We'd push the wormhole closed - prevent this
							return false;
						}
					}
					// joinDeleted stores a connection of the target that was removed to allow the join,
					// so it can be restored if the line comes back off
					var joinD = new Vector2i();
					if (!level.Connect(activeTrack, difference))
					{
						// See if the tile the user wants to move onto has a track or not
						from = GetTrack(target);
						// If not, it could just be to connect to the end of a straight
						if (from == null)
						{
							if (mode == BuildMode.Detect)
							{
								return false;
							}
							from = GetTrack(activeTrack);
							// Find the opposite direction
							var direction = -from.direction;
							if (direction == difference || direction == -difference)
							{
								return false;
							}
							// Not through wormholes
							if (level.GetPieceAt<Wormhole>(activeTrack + direction))
							{
								return false;
							}
							from = GetTrack(activeTrack + direction);
							// Only onto straights
							if (from && from.type != TrackType.Partial)
							{
								return false;
							}
							// Test if the other connection works
							if (!level.Connect(activeTrack + direction, difference))
							{
								return false;
							}
							// Test if this connection works too
							if (!level.Connect(activeTrack, direction))
							{
								level.Disconnect(activeTrack + direction, difference);
								return false;
							}
							target += direction;
							activeTrack += direction;
						}
						// If it is, we're trying to join onto it by removing one of its connections
						else
						{
							if (from.type == TrackType.Crossing)
							{
								return false;
							}
							// Find the leading connection of the partial and its other connection
							var direction = from.direction;
							var otherConnection = from.GetOtherConnection(direction);
							var directionNeighbour = GetTrack(target + direction);
							var otherNeighbour = GetTrack(target + otherConnection);
							// Only consider straights
							if (directionNeighbour && directionNeighbour.type != TrackType.Partial)
							{
								directionNeighbour = null;
							}
							if (otherNeighbour && otherNeighbour.type != TrackType.Partial)
							{
								otherNeighbour = null;
							}
							// Don't mess with ambigious directions and cases
							if (directionNeighbour && otherNeighbour)
							{
								return false;
							}
							if (directionNeighbour)
							{
								joinD = direction;
							}
							else if (otherNeighbour)
							{
								joinD = otherConnection;
							}
							else
							{
								return false;
							}

							level.Disconnect(target, joinD);

							// Test the connection
							if (!level.Connect(activeTrack, difference))
							{
								// If it fails, restore the connection and return (no change)
								level.Connect(target, joinD);
								return false;
							}
						}
					}
					hasDrawn = true;

					from = GetTrack(target);
					if (from != null && from.type == TrackType.Crossing)
					{
						if (!level.Connect(target, difference))
						{
							level.Disconnect(activeTrack, difference);
							return false;
						}
						joinedTo = from.position;
						joinedFrom = activeTrack;
						joinDeleted = new Vector2i();
						from = null;
					}
					lastDeletion = 0f;
					if (from != null && from.type != TrackType.Partial)
					{
						joinedTo = target;
						joinedFrom = target - difference;
						joinDeleted = joinD;
					}
				}
			}
		}
		else
		{
			if (!from.Connected(difference))
			{
				return false;
			}
			// Prevent crossings forming 90° corners
			if (from.type == TrackType.Crossing && difference != lastDragDirection && difference != -lastDragDirection)
			{
				return false;
			}
			// Undoes a join in progress when the line comes back off it, restoring any removed connection.
			// These parameters are only set when the line would be joined.
			if (activeTrack == joinedTo && activeTrack + difference == joinedFrom)
			{
				level.Disconnect(activeTrack, difference);
				if (joinDeleted.x != 0 || joinDeleted.y != 0)
				{
					level.Connect(joinedTo, joinDeleted);
				}
				joinedTo = new Vector2i(1000, 1000);
				joinedFrom = new Vector2i(1000, 1000);
				joinDeleted = new Vector2i();
				// If coming back off a crossing, disconnect its other side too
				if (from.type == TrackType.Crossing)
				{
					level.Disconnect(activeTrack, -difference);
				}
			}
		}
		lastDragDirection = difference;
		var old = activeTrack;
		activeTrack += difference;
		var indicatorWormhole = level.GetPieceAt<Wormhole>(activeTrack);
		if (indicatorWormhole != null)
		{
			activeTrack = indicatorWormhole.Twin.position + difference;
			if (!GetTrack(activeTrack) && indicatorWormhole.position == touchStarted)
			{
				activeTrack = indicatorWormhole.position;
			}
			if (activeTrack != Vector2i.FromVector3(thisFrameMouseWorldPosition))
			{
				// If moving through a wormhole away from the pointer, set the build mode to
				// DraggingElsewhere to continue from the wormhole's twin.
				if (activeTrack == indicatorWormhole.position)
				{
					mode = BuildMode.None;
				}
				else
				{
					mode = BuildMode.DraggingElsewhere;
					moved = true;
					lastMoveTime = Time.realtimeSinceStartup;
					lastStillWorldPosition = thisFrameMouseWorldPosition;
					lastWorldPosition = thisFrameMouseWorldPosition;
				}
			}
			else if (activeTrack == indicatorWormhole.position)
			{
				mode = BuildMode.RemovingFromMiddle;
			}
			// Otherwise continue drawing from under the pointer
			else
			{
				mode = BuildMode.Detect;
				offset = Vector3.zero;
			}
		}
		// If the destination is locked, and the target isn't a crossing, then cancel the move
		from = GetTrack(activeTrack);
		if (from)
		{
			if (from.locked && from.type != TrackType.Crossing)
			{
				activeTrack = old;
			}
		}
		else if (!level.GetPieceAt<Wormhole>(activeTrack))
		{
			mode = BuildMode.None;
			HideActiveTileIndicator();
		}

		if (activeTrack == touchStarted)
		{
			lastDeletion = 0f;
		}
		// Reset the deletion time when a straight leads onto a locked track
		else if (from && from.type == TrackType.Partial)
		{
			from = GetTrack(activeTrack + from.direction);
			if (from && from.locked && from.type != TrackType.Crossing)
			{
				lastDeletion = 0f;
			}
		}
		return true;
	}

	// Removes a track from the middle of a straight
	void UpdateDrawingRemoveFromMiddle(Vector3 mousePosition)
	{
		var from = GetTrack(activeTrack);
		var wormhole = level.GetPieceAt<Wormhole>(activeTrack);
		var delta = mousePosition - offset - activeTrack.ToVector3();
		delta.y = 0f;
		var direction = delta;
		if (Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
		{
			direction.z = 0;
		}
		else
		{
			direction.x = 0;
		}
		// Change the direction into a Vector2i
		var directionInt = Vector2i.FromVector3(direction.normalized);

		// Special cases for wormholes and crossings
		if (wormhole != null)
		{
			// Cancel when heading straight at the twin
			if (wormhole.Twin.position == activeTrack + directionInt + directionInt)
			{
				mode = BuildMode.None;
				HideActiveTileIndicator();
				return;
			}
			// Connect out of the wormhole and continue drawing from there
			if (level.Connect(activeTrack + directionInt, -directionInt))
			{
				mode = normalBuildMode;
				activeTrack += directionInt;
				lastDragDirection = directionInt;
				hasDrawn = true;
				return;
			}
		}
		// If deleting from the middle of a crossing with no straights on either side
		// in the drag direction, connect both sides
		else if (from && from.type == TrackType.Crossing)
		{
			var straight1 = GetTrack(activeTrack + directionInt);
			var straight2 = GetTrack(activeTrack - directionInt);
			if (straight1 && straight1.type == TrackType.Partial)
			{
				straight1 = null;
			}
			if (straight2 && straight2.type == TrackType.Partial)
			{
				straight2 = null;
			}
			if (!straight1 && !straight2)
			{
				level.Connect(activeTrack + directionInt, -directionInt);
				level.Connect(activeTrack - directionInt, directionInt);
				hasDrawn = true;
				mode = normalBuildMode;
				activeTrack += directionInt;
				lastDragDirection = directionInt;
				return;
			}
		}
		if (from == null || from.type == TrackType.Crossing)
		{
			// If we aren't moving onto a connected track, cancel the drag
			var first = GetTrack(activeTrack + directionInt);
			if (first == null || !first.Connected(-directionInt))
			{
				mode = BuildMode.None;
				HideActiveTileIndicator();
				return;
			}
			// Or we're moving onto an adjacent straight, so continue drawing from there
			else if (first.type == TrackType.Partial)
			{
				mode = normalBuildMode;
				activeTrack += directionInt;
				return;
			}
			else
			{
				var second = GetTrack(first.position + first.GetOtherConnection(-directionInt));
				// If the next track after that is a straight, continue drawing from there
				if (second != null && second.type == TrackType.Partial)
				{
					mode = normalBuildMode;
					activeTrack += directionInt;
					return;
				}
			}
		}
		Track splitPiece = null;
		// If we can disconnect in the drag direction from this position
		if (level.Disconnect(activeTrack, directionInt) || (wormhole != null && level.Disconnect(activeTrack + directionInt, -directionInt)))
		{
			splitPiece = GetTrack(activeTrack);
			var straight = GetTrack(activeTrack + directionInt);
			// Special handling against splitting crossings
			if (straight != null && straight.type == TrackType.Crossing)
			{
				var finalStraight = GetTrack(straight.position + directionInt);
				if (finalStraight != null && finalStraight.type == TrackType.Partial)
				{
					level.Connect(activeTrack, directionInt);
					mode = BuildMode.Detect;
					activeTrack += directionInt;
					lastDragDirection = directionInt;
					return;
				}
				else
				{
					level.Connect(activeTrack, directionInt);
					activeTrack += directionInt;
					return;
				}
			}
			mode = BuildMode.Detect;
			if (straight != null)
			{
				var last = GetTrack(straight.position + straight.GetOtherConnection(-directionInt));
				if (last != null && last.type == TrackType.Partial)
				{
					level.Connect(activeTrack, directionInt);
					mode = BuildMode.Detect;
					activeTrack += directionInt;
					return;
				}
			}
			// If there's a wormhole ahead, continue from its twin
			else
			{
				wormhole = level.GetPieceAt<Wormhole>(activeTrack + directionInt);
				if (wormhole != null)
				{
					activeTrack = wormhole.Twin.position;
					mode = BuildMode.DraggingElsewhere;
				}
				else
				{
					level.Connect(activeTrack, directionInt);
					activeTrack += directionInt;
					mode = BuildMode.Detect;
					return;
				}
			}
			// When leaving a crossing, disconnect its other side too
			if (from != null && from.type == TrackType.Crossing)
			{
				level.Disconnect(activeTrack, -directionInt);
			}
			lastDeletionPosition = activeTrack;
			activeTrack += directionInt;
			lastDeletion = UnityEngine.Time.realtimeSinceStartup;
			lastDeletionDirection = directionInt;
			if (wormhole != null)
			{
				splitPiece = GetTrack(wormhole.Twin.position - directionInt);
			}
			else if (splitPiece != null && splitPiece.type == TrackType.Crossing)
			{
				splitPiece = GetTrack(splitPiece.position - directionInt);
			}
		}
		// Otherwise choose which of the straight's connections to disconnect
		else
		{
			var dir = from.direction;
			var other = from.GetOtherConnection(dir);
			// Calculate the length of the track in either direction
			var dirLength = CalculateTrackLength(activeTrack, dir);
			var otherLength = CalculateTrackLength(activeTrack, other);
			var dirTrack = GetTrack(activeTrack + dir);
			var otherTrack = GetTrack(activeTrack + other);
			Vector2i best;
			if (dirTrack && dirTrack.type == TrackType.Partial)
			{
				best = dir;
			}
			else if (otherTrack && otherTrack.type == TrackType.Partial)
			{
				best = other;
			}
			else if (dirTrack && dirTrack.type == TrackType.Crossing)
			{
				var extra = GetTrack(activeTrack + dir + dir);
				// If there's a straight beyond the crossing, disconnect towards it
				if (extra && extra.type == TrackType.Partial)
				{
					best = dir;
				}
				else
				{
					best = other;
				}
			}
			else if (otherTrack && otherTrack.type == TrackType.Crossing)
			{
				var extra = GetTrack(activeTrack + other + other);
				if (extra && extra.type == TrackType.Partial)
				{
					best = other;
				}
				else
				{
					best = dir;
				}
			}
			// If there's a wormhole that continues on into a straight, disconnect towards it
			else if (!dirTrack)
			{
				var dirWormhole = level.GetPieceAt<Wormhole>(activeTrack + dir);
				var track = dirWormhole ? GetTrack(dirWormhole.Twin.position + dir) : null;
				if (track && track.type == TrackType.Partial)
				{
					best = dir;
				}
				else
				{
					best = other;
				}
			}
			else if (!otherTrack)
			{
				var otherWormhole = level.GetPieceAt<Wormhole>(activeTrack + other);
				var track = otherWormhole ? GetTrack(otherWormhole.Twin.position + other) : null;
				if (track && track.type == TrackType.Partial)
				{
					best = other;
				}
				else
				{
					best = dir;
				}
			}
			// Disconnect the shorter side
			else if (dirLength < otherLength)
			{
				best = dir;
			}
			else if (otherLength < dirLength)
			{
				best = other;
			}
			// If one direction is opposite to the drag, disconnect the other
			else if (dir == -directionInt)
			{
				best = other;
			}
			else if (other == -directionInt)
			{
				best = dir;
			}
			// Keep the side that is connected in the drag direction
			else if (dirTrack.Connected(directionInt))
			{
				best = other;
			}
			else if (otherTrack.Connected(directionInt))
			{
				best = dir;
			}
			else if (otherTrack.type == TrackType.Partial && dirTrack.type == TrackType.Straight)
			{
				best = dir;
			}
			else if (dirTrack.type == TrackType.Partial && otherTrack.type == TrackType.Straight)
			{
				best = other;
			}
			// Otherwise, use the distance from the last pointer position to the midpoints of both connections
			else
			{
				var mid1 = from.position.ToVector3() + dir.ToVector3() * 0.5f;
				var mid2 = from.position.ToVector3() + other.ToVector3() * 0.5f;
				var dMid1 = lastWorldPosition - mid1;
				var dMid2 = lastWorldPosition - mid2;
				if (dMid1.sqrMagnitude < dMid2.sqrMagnitude)
				{
					best = other;
				}
				else
				{
					best = dir;
				}
			}
			level.Disconnect(activeTrack, best);
			splitPiece = GetTrack(activeTrack + best);
			var bestWormhole = level.GetPieceAt<Wormhole>(activeTrack + best);
			if (bestWormhole)
			{
				splitPiece = GetTrack(bestWormhole.Twin.position + best);
			}
			else if (splitPiece != null && splitPiece.type == TrackType.Crossing)
			{
				// Disconnect the crossing's far side as well
				level.Disconnect(activeTrack + best, best);
				splitPiece = GetTrack(splitPiece.position + best);
			}
			lastDeletionPosition = activeTrack;
			if (from.position != activeTrack)
			{
				activeTrack += best;
			}
			mode = BuildMode.Detect;
			lastDeletionDirection = best;
			// Move back
			UpdateDrawingTo(activeTrack + directionInt);
		}
		if (splitPiece != null)
		{
			directionInt = -splitPiece.direction;
			var splitNeighbour = GetTrack(splitPiece.position - directionInt);
			if (splitNeighbour == null)
			{
				var splitWormhole = level.GetPieceAt<Wormhole>(splitPiece.position - directionInt);
				splitNeighbour = GetTrack(splitWormhole.Twin.position - directionInt);
				// If the wormhole leads onto a straight, disconnect that straight
				if (splitNeighbour != null && splitNeighbour.type == TrackType.Partial)
				{
					level.Disconnect(splitWormhole.Twin.position - directionInt, directionInt);
				}
			}
			else if (splitNeighbour.type == TrackType.Partial)
			{
				level.Disconnect(splitPiece.position, -directionInt);
			}
			// Disconnect a crossing that leads onto a straight
			else if (splitNeighbour.type == TrackType.Crossing)
			{
				var pastCrossing = GetTrack(splitNeighbour.position - directionInt);
				if (pastCrossing != null && pastCrossing.type == TrackType.Partial)
				{
					level.Disconnect(splitNeighbour.position, directionInt);
					level.Disconnect(splitNeighbour.position, -directionInt);
				}
			}
		}
	}

	// Scores the track that continues from the start position in the given direction.
	// Ends at a straight return the distance to it, open ends and locked tracks return a high score.
	int CalculateTrackLength(Vector2i start, Vector2i direction)
	{
		var current = start;
		var max = 1000;
		var lockedMax = 2000;
		for (var i = 0; i < max; i++)
		{
			current += direction;
			var here = GetTrack(current);
			if (here == null)
			{
				return max - i;
			}
			if (here.locked)
			{
				// Locked tracks score higher than open ends, except locked crossings
				if (here.type == TrackType.Crossing)
				{
					return max - i;
				}
				return lockedMax - i;
			}
			else if (here.type == TrackType.Partial)
			{
				return i;
			}
			else if (current == start)
			{
				return 0;
			}
			direction = here.GetOtherConnection(-direction);
		}
		return 0;
	}

	// Updates the drawing towards a cardinal, or intermediate position
	void UpdateDrawingTowards(Vector2i target)
	{
		var path = Line(activeTrack, target);
		var last = activeTrack;
		var swipeTutorial = GameObject.Find("Swipe Tutorial");
		foreach (var line in path)
		{
			var diff = line - last;
			var obeyedDiagonal = diff.IsDiagonal();
			// Fix for particularly awkward diagonal line movements, that shouldn't deviate like this
			if (swipeTutorial && last.x == 2 && last.y == 3 && line.y == 4)
			{
				UpdateDrawingTo(new Vector2i(3, 3));
				if (line.x == 2)
				{
					UpdateDrawingTo(new Vector2i(3, 4));
				}
				obeyedDiagonal = false;
			}
			if (obeyedDiagonal)
			{
				// Split the diagonal into two cardinal steps
				var result = new Vector2i(line.x, last.y);
				var other = new Vector2i(last.x, line.y);
				// Check whether both directions would be blocked, or not
				var block1 = level.IsBlocked(result);
				var block2 = level.IsBlocked(other);
				// If the track is a wormhole, the other is favoured
				if (!block1 && !block2 && level.GetPieceAt<Wormhole>(result))
				{
					block1 = true;
				}
				if (!block1 && !block2 && level.GetPieceAt<Wormhole>(other))
				{
					block2 = true;
				}
				// If not, and we can connect to that result, then take that route
				if (block1 == block2)
				{
					if (level.IsConnected(last, result))
					{
						UpdateDrawingTo(result);
					}
					else if (level.IsConnected(last, other))
					{
						UpdateDrawingTo(other);
					}
					else if (level.CouldConnect(last, result))
					{
						UpdateDrawingTo(result);
					}
					else
					{
						UpdateDrawingTo(other);
					}
				}
				else if (block2)
				{
					UpdateDrawingTo(result);
				}
				else
				{
					UpdateDrawingTo(other);
				}
			}
			var success = UpdateDrawingTo(line);
			last = activeTrack;
			if (!success && !obeyedDiagonal)
			{
				// If the step failed, try the other cardinal direction towards the target
				var d = target - activeTrack;
				if (diff.x != 0 && d.y != 0)
				{
					diff.x = 0;
					diff.y = d.y <= 0 ? -1 : 1;
				}
				else if (diff.y != 0 && d.x != 0)
				{
					diff.x = d.x <= 0 ? -1 : 1;
					diff.y = 0;
				}
				else
				{
					break;
				}
				success = UpdateDrawingTo(last + diff);
			}
			if (!success)
			{
				break;
			}
		}
	}

	// Converts a screen position to a level-space position
	Vector3 ScreenToLevel(Vector3 screen)
	{
		var container = level.container;
		var main = Camera.main;
		var ray = main.ScreenPointToRay(screen);
		// Intersect with the level plane, slightly raised
		var plane = new Plane(container.up, container.position + new Vector3(0f, 0.3f, 0f));
		var dist = 0f;
		if (plane.Raycast(ray, out dist))
		{
			return container.InverseTransformPoint(ray.GetPoint(dist));
		}
		return screen;
	}

	// Converts level-spaced to a screen position
	Vector2 LevelToScreen(Vector3 p)
	{
		var main = Camera.main;
		p = level.container.TransformPoint(p);
		p = main.WorldToScreenPoint(p);
		return p;
	}

	// Gets the closest direction from 0 for a given delta vector
	Vector2i GetClosestDirection(Vector3 delta)
	{
		if (Mathf.Abs(delta.x) > Mathf.Abs(delta.z))
		{
			if (delta.x > 0)
			{
				return Vector2i.right;
			}
			return Vector2i.left;
		}
		if (delta.z > 0)
		{
			return Vector2i.up;
		}
		return Vector2i.down;
	}

	// Iterates over positions on a path between the given points, usin Bresenham's line
	// tracking algorithm
	static IEnumerable<Vector2i> Line(Vector2i start, Vector2i end, bool includeStart=false)
	{
		if (includeStart)
		{
			yield return start;
		}
		var position = start;
		var dx = System.Math.Abs(end.x - start.x);
		var dy = System.Math.Abs(end.y - start.y);
		var sx = System.Math.Sign(end.x - start.x);
		var sy = System.Math.Sign(end.y - start.y);
		var swap = false;
		if (dy > dx)
		{
			var swapper = dx;
			dx = dy;
			dy = swapper;
			swap = true;
		}
		var d = 2 * dy - dx;
		for (var i = 0; i < dx; i++)
		{
			while (d >= 0)
			{
				d -= 2 * dx;
				if (swap)
				{
					position.x += sx;
				}
				else
				{
					position.y += sy;
				}
			}
			d += 2 * dy;
			if (swap)
			{
				position.y += sy;
			}
			else
			{
				position.x += sx;
			}
			yield return position;
		}
	}

	// The active tile indicator highlights the selected tile. It is more opaque while the pointer is
	// down than while hovering, and fades back when the pointer is released.

	public void HideActiveTileIndicator()
	{
		if (activeTileIndicator)
		{
			activeTileIndicator.SetActive(false);
		}
	}

	void MoveActiveTileIndicatorTo(Vector2i position)
	{
		if (activeTileIndicator)
		{
			activeTileIndicator.transform.position = level.container.TransformPoint(position.ToVector3() + new Vector3(0f, 0.35f, 0f));
			activeTileIndicator.SetActive(level.IsValid(position));
		}
	}

	IEnumerator FadeActiveTileIndicator()
	{
		if (activeTileIndicatorMaterial)
		{
			var elapsed = 0f;
			while (elapsed < activeTileIndicatorFadeDuration)
			{
				elapsed += Time.unscaledDeltaTime;
				var t = Mathf.Clamp01(Easing.Cubic.Out(elapsed / activeTileIndicatorFadeDuration));
				activeTileIndicatorMaterial.SetFloat(_Alpha, Mathf.Lerp(activeTileIndicatorDownAlpha, activeTileIndicatorHoverAlpha, t));
				yield return null;
			}
			activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorHoverAlpha);
		}
	}

	// Convenience functions

	bool IsConnected(Vector2i start, Vector2i end, int maxLength = 1000)
	{
		var from = GetTrack(start);
		if (from == null)
		{
			return false;
		}
		if (start == end)
		{
			return true;
		}
		foreach (var connection in from.Connections)
		{
			var current = start;
			var dir = connection;
			from = GetTrack(current + dir);
			if (from == null || !from.Connected(-dir))
			{
				continue;
			}

			for (var i = 0; i < maxLength; i++)
			{
				current += dir;
				from = GetTrack(current);
				if (from == null)
				{
					break;
				}
				if (from.position == end)
				{
					return true;
				}
				if (from.type == TrackType.Partial)
				{
					break;
				}
				dir = from.GetOtherConnection(-dir);
			}
		}
		return false;
	}

	IEnumerator PushUndoGroupIfIdle()
	{
		yield return new WaitForSecondsRealtime(pushUndoGroupIfIdleDelay);
		if (level.PushUndoGroup())
		{
			level.SaveProgress();
		}
	}
}
