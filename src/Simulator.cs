/*
 * Runs a grid-based train puzzle as a fixed-rate step simulation. Update turns scaled time into
 * whole steps and advances every train through a per-train state machine whose rules depend on the
 * simulation state: Intro, Running, Outro or Stopped. Start collects each locomotive's carriages,
 * StartIntro drives trains in along an off-grid curve, StartSimulation builds each train's path
 * from track and wormholes, and stops let passengers board, alight and bounce. Completion leads to
 * an outro along a curve and then to game.Exit, while StopSimulation restores the piece state
 * saved at the last start. The step counter, time, bounces set and complete/failed/doorsOpen flags
 * are shared across these phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Level))]
public class Simulator : MonoBehaviour
{
    public LevelDatabase levels;

    public Sounds sounds;

    public UnityEvent onStart;

    public UnityEvent onComplete;

    public CarriageEvent onCarriageSlimed;

    public PassengerCarriageEvent onPassengerBoarded;

    public PassengerHomeEvent onPassengerAlighted;

    /// <summary>
    /// Simulation steps per second of scaled time; Update multiplies deltaTime by it, and several
    /// animation calls receive it so they last a whole number of steps.
    /// </summary>
    public float stepsPerSecond = 5;

    /// <summary>
    /// Applied to Time.timeScale while the simulation is not stopped and FastForward is set.
    /// </summary>
    public float fastForwardTimeScale = 3;

    /// <summary>
    /// Train progress along the outro curve at which game.Exit is called; EndOutroIfReady uses one
    /// of these three values, checking showCredits first, then waitForMonolith, then this default.
    /// </summary>
    public int exitProgress = 5;

    public int exitProgressWhileRaisingMonolith = 10;

    public int exitProgressBeforeShowingCredits = 10;

    public bool Complete
    {
        get
        {
            return complete;
        }
    }

    public bool Failed
    {
        get
        {
            return failed;
        }
    }

    public bool FastForward
    {
        get
        {
            return fastForward;
        }
        set
        {
            fastForward = value;

            // While stopped only the flag is stored; StartSimulation applies it to Time.timeScale
            // when the run begins.
            if (state != SimulationState.Stopped)
            {
                Time.timeScale = fastForward ? fastForwardTimeScale : 1;
            }
        }
    }

    /// <summary>
    /// True in every state except Intro.
    /// </summary>
    public bool Ready
    {
        get
        {
            return state != SimulationState.Intro;
        }
    }

    public bool Running
    {
        get
        {
            return state == SimulationState.Running;
        }
    }

    public List<Train> Trains
    {
        get
        {
            return trains;
        }
    }

    private AudioSource audio;

    private Level level;

    private Game game;

    private Music music;

    private bool complete;

    private bool exiting;

    private bool failed;

    private bool fastForward;

    private bool startAfterIntro;

    /// <summary>
    /// Number of whole steps already processed since the last reset; time - step is the fraction
    /// used to interpolate transforms between steps.
    /// </summary>
    private int step;

    /// <summary>
    /// Accumulated steps as a float, e.g. 5 steps per second over 0.5 s adds 2.5.
    /// </summary>
    private float time;

    private SimulationState state;

    private List<Train> trains;

    /// <summary>
    /// Carriage cells where two passengers have already bounced this run; stops for a pair are
    /// skipped there, and StopSimulation clears it.
    /// </summary>
    private HashSet<Vector2i> bounces;

    private bool outroProhibited;

    private bool showCredits;

    private bool waitForMonolith;

    /// <summary>
    /// Set once every passenger stands on a home; after that Fail always returns false.
    /// </summary>
    private bool doorsOpen;

    /// <summary>
    /// Handle of the coroutine that StartIntro starts to fade the menu music out as the first train
    /// comes in.
    /// </summary>
    internal Coroutine fadeMusicDuringIntro;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
        level = GetComponent<Level>();
        game = GetComponent<Game>();
    }

    /// <summary>
    /// Resets the run flags and recreates the train list and bounce set each time the component is
    /// enabled; Start fills the train list afterwards.
    /// </summary>
    private void OnEnable()
    {
        trains = new List<Train>();
        bounces = new HashSet<Vector2i>();

        complete = false;
        doorsOpen = false;
        exiting = false;
        failed = false;
        startAfterIntro = false;
        outroProhibited = false;

        state = SimulationState.Stopped;
    }

    private void Start()
    {
        music = FindObjectOfType<Music>();

        // Walks backward from each locomotive along its track to collect the carriages coupled
        // behind it.
        foreach (Locomotive locomotive in level.GetPieces<Locomotive>())
        {
            List<Carriage> carriages = new List<Carriage>();
            Vector2i carriagePosition = locomotive.position;
            Vector2i direction = locomotive.direction;

            // Caps a train at 100 carriages.
            for (int i = 0; i < 100; ++i)
            {
                Track track = level.GetPieceAt<Track>(carriagePosition);

                // GetOtherConnection gives the track's other end; negating it keeps direction as
                // the travel direction, so subtracting it below steps one cell toward the rear.
                direction = -track.GetOtherConnection(direction);

                carriagePosition -= direction;
                Carriage carriage = level.GetPieceAt<Carriage>(carriagePosition);

                // The first cell without a carriage ends the train.
                if (carriage == null)
                {
                    break;
                }

                carriages.Add(carriage);
            }

            // Carriages are ordered from the one next to the locomotive to the rearmost.
            trains.Add(new Train(locomotive, carriages));
        }
    }

    private void Update()
    {
        // Nothing advances or animates while stopped.
        if (state == SimulationState.Stopped)
        {
            return;
        }

        time += Time.deltaTime * stepsPerSecond;

        // Several steps can run in one frame when the frame is long or the time scale is high;
        // each step advances all trains in list order.
        int targetStep = Mathf.FloorToInt(time);
        while (targetStep > step)
        {
            step += 1;

            foreach (Train train in trains)
            {
                StepTrain(train);
            }
        }

        // Phase checks run after stepping so they see the latest train states; transforms are
        // updated last using the new progress.
        EndIntroIfReady();
        StartOutroIfReady();
        EndOutroIfReady();

        foreach (Train train in trains)
        {
            UpdateTrainTransform(train);
        }
    }

    /// <summary>
    /// Scheduled by PickUpAndDropOff once every passenger is home; only InnerExit doors open, but
    /// every door shows green lights. StopSimulation cancels any pending call.
    /// </summary>
    private void DoOpenDoors()
    {
        foreach (Door door in level.GetPieces<Door>())
        {
            if (door.Type == DoorType.InnerExit)
            {
                door.Open();
            }
        }

        foreach (Door door in level.GetPieces<Door>())
        {
            door.ShowGreenLights();
        }
    }

    /// <summary>
    /// Completion needs every train in Stopped_2 with its locomotive on a position that
    /// level.IsValid rejects, and every passenger on a home; with no trains only the passenger
    /// check counts.
    /// </summary>
    private bool CalculateComplete()
    {
        foreach (Train train in trains)
        {
            if (train.state != TrainState.Stopped_2)
            {
                return false;
            }

            if (level.IsValid(train.locomotive.position))
            {
                return false;
            }
        }

        return AllPassengersOnHomes();
    }

    /// <summary>
    /// True when there are no passengers.
    /// </summary>
    private bool AllPassengersOnHomes()
    {
        foreach (Passenger passenger in level.GetPieces<Passenger>())
        {
            if (level.GetPieceAt<Home>(passenger.position) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// StartSimulation calls this directly after switching to Running, so a Stopped state is never
    /// passed in from there.
    /// </summary>
    private void StepTrain(Train train)
    {
        switch (state)
        {
            case SimulationState.Running:
                StepTrainRunning(train);
                break;
            case SimulationState.Intro:
                StepTrainIntro(train);
                break;
            case SimulationState.Outro:
                StepTrainOutro(train);
                break;
        }
    }

    /// <summary>
    /// Per-step train state machine for the Running phase. Moving and Starting_2 advance one cell
    /// per step; the _1/_2 states hold for one step each. A normal stop runs Moving to Stopping_1
    /// to Stopping_2, which makes one last move, then Stopped_1 and Stopped_2.
    /// </summary>
    private void StepTrainRunning(Train train)
    {
        switch (train.state)
        {
            case TrainState.Starting_2:
            case TrainState.Moving:
                train.progress += 1;

                UpdateTrainPieces(train);
                // Closes any door now under the rearmost piece after the move.
                CloseDoorBehindTrain(train);

                // ShouldTrainStop is evaluated first and has side effects (opening homes, turning
                // passengers). Reaching progress Length - 1 also stops the train, and Stopping_2
                // then moves it to Length, which Stopped_2 treats as the end of the path.
                if (ShouldTrainStop(train) || train.progress == train.path.Length - 1)
                {
                    train.state = TrainState.Stopping_1;

                    train.locomotive.audio.Stop();
                    sounds.Play(sounds.train_stopping, train.locomotive.audio);
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;
            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;
            // A start that must stop after a single cell: three one-step states, with the stopping
            // sound at the first, and StartingAndStopping_3 making the only move.
            case TrainState.StartingAndStopping_1:
                train.state = TrainState.StartingAndStopping_2;
                train.locomotive.audio.Stop();
                sounds.Play(sounds.train_stopping, train.locomotive.audio);
                CloseDoorBehindTrain(train);
                break;
            case TrainState.StartingAndStopping_2:
                train.state = TrainState.StartingAndStopping_3;
                break;
            case TrainState.Stopping_2:
            case TrainState.StartingAndStopping_3:
                // The final move of a stop; boarding and alighting are tried right on arrival, and
                // the result is ignored because the train pauses in Stopped_1 either way.
                train.progress += 1;

                UpdateTrainPieces(train);

                train.state = TrainState.Stopped_1;

                PickUpAndDropOff(train);
                break;
            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;
            case TrainState.Stopped_2:
                // Each time something boards, alights or bounces, the train pauses one more step
                // and tries again, so it leaves only when nothing more happens.
                if (PickUpAndDropOff(train))
                {
                    train.state = TrainState.Stopped_1;
                }
                else if (train.progress < train.path.Length)
                {
                    Door exitDoor = level.GetPieceAt<Door>(train.path.GetPosition(train.progress + 1));
                    // A closed door directly ahead keeps the train here; completion is checked
                    // once per run since complete stays true after it is set.
                    if (exitDoor && exitDoor.IsOpen() == false)
                    {
                        if (complete == false)
                        {
                            complete = CalculateComplete();

                            if (complete)
                            {
                                onComplete.Invoke();
                                sounds.Play(sounds.level_complete, audio);

                                if (exitDoor.exitType == DoorExitType.Primary)
                                {
                                    game.Complete();
                                }
                                else if (exitDoor.exitType == DoorExitType.Secondary)
                                {
                                    game.SecondaryComplete();
                                }
                            }
                            else if (Fail())
                            {
                                exitDoor.Flash();

                                Vector2i position = exitDoor.position;
                                // Looks up to 10 cells back along the inner exit door's opposite
                                // direction for the matching outer exit door.
                                for (int i = 0; i < 10; ++i)
                                {
                                    position -= exitDoor.direction;

                                    Door outerExit = level.GetPieceAt<Door>(position);
                                    if (outerExit && outerExit.Type == DoorType.OuterExit)
                                    {
                                        outerExit.Flash();
                                        break;
                                    }
                                }

                                sounds.Play(sounds.level_failed, audio);

                                train.locomotive.driver.Driving = false;
                            }
                        }
                    }
                    else
                    {
                        // No closed door ahead, so the train starts; it uses the one-cell
                        // start-and-stop sequence when it would have to stop right after its first
                        // move.
                        if (ShouldTrainStop(train) || train.progress == train.path.Length - 1)
                        {
                            train.state = TrainState.StartingAndStopping_1;
                        }
                        else
                        {
                            train.state = TrainState.Starting_1;
                            train.locomotive.driver.Driving = true;
                        }

                        sounds.Play(sounds.train_starting, train.locomotive.audio);
                        sounds.Loop(sounds.train_going, train.locomotive.audio);
                    }
                }
                else
                {
                    // The path has run out; the interrupted sound plays only on the run's first
                    // failure, but this branch repeats every step while the train stays here.
                    if (Fail())
                    {
                        sounds.Play(sounds.train_interrupted, train.locomotive.audio);
                    }

                    if (showCredits == false)
                    {
                        train.locomotive.driver.Driving = false;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Marks the run failed; returns true only when it was not already failed and the doors have
    /// not opened.
    /// </summary>
    private bool Fail()
    {
        if (failed == false && doorsOpen == false)
        {
            failed = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Intro state machine: progress starts negative and counts up as the train comes in along its
    /// curve.
    /// </summary>
    private void StepTrainIntro(Train train)
    {
        switch (train.state)
        {
            case TrainState.Starting_2:
            case TrainState.Moving:
                train.progress += 1;

                // Opens the outer entry door two steps before progress reaches zero.
                if (train.progress == -2)
                {
                    Door door = FindDoorFromTrackCurve(train.curve, DoorType.OuterEntry);
                    if (door)
                    {
                        door.Open();
                    }
                }
                else if (train.progress == train.curveDistance + train.carriages.Count)
                {
                    Door door = FindDoorFromTrackCurve(train.curve, DoorType.InnerEntry);
                    if (door)
                    {
                        train.state = TrainState.Stopping_1;

                        train.locomotive.audio.Stop();
                        sounds.Play(sounds.train_stopping, train.locomotive.audio);

                        Door outer = FindDoorFromTrackCurve(train.curve, DoorType.OuterEntry);
                        if (outer)
                        {
                            outer.Close();
                        }
                    }
                    else
                    {
                        train.state = TrainState.Moving;
                    }
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;
            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;
            case TrainState.Stopping_2:
                train.progress += 1;
                train.state = TrainState.Stopped_1;

                train.locomotive.driver.Driving = false;
                break;
            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;
            case TrainState.Stopped_2:
                // A stopped train alternates between Stopped_1 and Stopped_2 until EndIntroIfReady
                // sees every train in Stopped_2.
                train.state = TrainState.Stopped_1;
                break;
        }
    }

    /// <summary>
    /// Starts at the cell beside the curve on the side opposite its direction and follows track for
    /// up to 20 cells, returning the first door of the requested type. The door check comes before
    /// the track check, so a door cell without track is still found. Returns null at the first cell
    /// with no track.
    /// </summary>
    private Door FindDoorFromTrackCurve(TrackCurve curve, DoorType type)
    {
        Vector2i direction = -curve.direction;
        Vector2i position = curve.position + direction;

        for (int i = 0; i < 20; ++i)
        {
            Door door = level.GetPieceAt<Door>(position);
            if (door && door.Type == type)
            {
                return door;
            }

            Track track = level.GetPieceAt<Track>(position);
            if (track == null)
            {
                break;
            }

            direction = track.GetOtherConnection(-direction);
            position += direction;
        }

        return null;
    }

    private void StepTrainOutro(Train train)
    {
        // Trains not assigned a curve in StartOutroIfReady stay still during the outro.
        if (!train.curve)
        {
            return;
        }

        switch (train.state)
        {
            case TrainState.Starting_2:
            case TrainState.Moving:
                train.progress += 1;

                // With curve.Length 6.4 the stop is decided when progress reaches 6, and
                // Stopping_2 then leaves the train at 7.
                if (train.progress > Mathf.FloorToInt(train.curve.Length) - 1)
                {
                    train.state = TrainState.Stopping_1;

                    train.locomotive.audio.Stop();
                    sounds.Play(sounds.train_stopping, train.locomotive.audio);
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;
            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;
            case TrainState.Stopping_2:
                train.progress += 1;
                train.state = TrainState.Stopped_1;

                train.locomotive.driver.Driving = false;
                break;
            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;
            case TrainState.Stopped_2:
                // After each stop the outer exit door opens and the train starts again, so it
                // keeps advancing until EndOutroIfReady exits.
                Door door = FindDoorFromTrackCurve(train.curve, DoorType.OuterExit);
                if (door)
                {
                    door.Open();
                }

                train.state = TrainState.Starting_1;

                train.locomotive.driver.Driving = true;
                break;
        }
    }

    /// <summary>
    /// Decides whether a moving train must stop, looking at where its pieces will be after the one
    /// further move that Stopping_2 makes. It also opens matching homes and turns waiting
    /// passengers toward the train as soon as a stop is decided.
    /// </summary>
    private bool ShouldTrainStop(Train train)
    {
        bool shouldStop = false;

        // Checks for a closed door at progress + 2, the cell beyond where the locomotive will come
        // to rest.
        Door exitDoor = level.GetPieceAt<Door>(train.path.GetPosition(train.progress + 2));
        if (exitDoor && exitDoor.IsOpen() == false)
        {
            shouldStop = true;
        }

        // The first carriage is evaluated at train.progress, its cell after the final move;
        // UpdateTrainPieces currently has it at progress - 1.
        int carriageProgress = train.progress;

        foreach (Carriage carriage in train.carriages)
        {
            Vector2i carriagePosition = train.path.GetPosition(carriageProgress);

            // A rider is found at the carriage's present cell, but homes are sought next to its
            // future cell.
            Passenger passenger = level.GetPieceAt<Passenger>(carriage.position);

            if (passenger)
            {
                Home home = GetAdjacentEmptyHome(carriagePosition, passenger.color);
                if (home)
                {
                    home.SetColor(passenger.color);
                    home.Open(stepsPerSecond);

                    shouldStop = true;
                }
            }
            else
            {
                // Counts passengers next to the future cell that are neither riding a carriage nor
                // on a home.
                List<Passenger> passengers = new List<Passenger>();

                foreach (Passenger pass in level.GetPiecesAdjacentTo<Passenger>(carriagePosition))
                {
                    if (level.GetPieceAt<Carriage>(pass.position))
                    {
                        continue;
                    }

                    if (level.GetPieceAt<Home>(pass.position))
                    {
                        continue;
                    }

                    passengers.Add(pass);
                }

                // One waiting passenger, or two at a cell with no bounce yet, forces a stop; three
                // or more, or two at an already bounced cell, do not.
                if (passengers.Count == 1 || (passengers.Count == 2 && bounces.Contains(carriagePosition) == false))
                {
                    shouldStop = true;

                    foreach (Passenger pass in passengers)
                    {
                        pass.direction = carriagePosition - pass.position;
                        pass.TurnToFaceDirection(stepsPerSecond);
                    }
                }
            }

            carriageProgress -= 1;
        }

        return shouldStop;
    }

    /// <summary>
    /// Lets each carriage drop off or pick up at most one passenger and returns true if anything
    /// boarded, alighted or bounced.
    /// </summary>
    private bool PickUpAndDropOff(Train train)
    {
        bool shouldStop = false;

        foreach (Carriage carriage in train.carriages)
        {
            Passenger pass = level.GetPieceAt<Passenger>(carriage.position);

            if (pass)
            {
                Home home = GetAdjacentEmptyHome(carriage.position, pass.color);
                if (home)
                {
                    // The direction is computed before the position is moved onto the home.
                    pass.direction = home.position - pass.position;
                    pass.position = home.position;

                    pass.Alight(home, stepsPerSecond);
                    carriage.Alighted(stepsPerSecond);

                    // The first time every passenger is home, the doors open after three steps'
                    // worth of time, e.g. 0.6 s at 5 steps per second.
                    if (doorsOpen == false && AllPassengersOnHomes())
                    {
                        doorsOpen = true;
                        Invoke("DoOpenDoors", 3 / stepsPerSecond);
                    }

                    onPassengerAlighted.Invoke(pass, home);

                    shouldStop = true;
                }
            }
            else
            {
                Passenger other = null;

                foreach (Passenger p in level.GetPiecesAdjacentTo<Passenger>(carriage.position))
                {
                    if (level.GetPieceAt<Carriage>(p.position))
                    {
                        continue;
                    }

                    if (level.GetPieceAt<Home>(p.position))
                    {
                        continue;
                    }

                    // A slimy carriage is skipped by passengers that are not slimy; they turn to
                    // the camera unless they are already turning.
                    if (carriage.Slimy && p.slimy == false)
                    {
                        if (p.Turning == false)
                        {
                            p.TurnToFaceCamera(stepsPerSecond);
                        }

                        continue;
                    }

                    // The first eligible passenger becomes the candidate.
                    if (other == false)
                    {
                        other = p;
                        continue;
                    }

                    // A second passenger on the exact opposite side, e.g. carriage (3,3) with
                    // passengers at (3,4) and (3,2), makes both bounce, once per cell, and neither
                    // boards. The candidate is cleared so a later passenger can still be chosen.
                    if (carriage.position - other.position == p.position - carriage.position)
                    {
                        if (bounces.Contains(carriage.position) == false)
                        {
                            other.Bounce(carriage, stepsPerSecond);
                            p.Bounce(carriage, stepsPerSecond);

                            bounces.Add(carriage.position);

                            shouldStop = true;
                        }

                        other = null;
                        continue;
                    }

                    // A passenger one cell behind the carriage in its travel direction replaces
                    // the current candidate; otherwise the earlier one is kept.
                    if (carriage.position - p.position == carriage.direction)
                    {
                        other = p;
                        continue;
                    }
                }

                if (other)
                {
                    // The boarding passenger takes the carriage's cell.
                    other.position = carriage.position;

                    Home home = GetAdjacentEmptyHome(carriage.position, other.color);
                    // If a matching home is already adjacent, the passenger boards facing away
                    // from it and the home opens; otherwise the carriage plays its boarded
                    // animation.
                    if (home)
                    {
                        other.Board(carriage, stepsPerSecond, Quaternion.LookRotation(carriage.position.ToVector3() - home.position.ToVector3(), Vector3.up));
                        home.SetColor(other.color);
                        home.Open(stepsPerSecond);
                    }
                    else
                    {
                        other.Board(carriage, stepsPerSecond);
                        carriage.Boarded(stepsPerSecond);
                    }

                    // A slimy passenger slimes the carriage, which then turns away non-slimy
                    // passengers at the check above.
                    if (other.slimy)
                    {
                        carriage.Slimed(stepsPerSecond);
                        onCarriageSlimed.Invoke(carriage);
                    }

                    onPassengerBoarded.Invoke(other, carriage);

                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }

    /// <summary>
    /// Picks an unoccupied adjacent home of the passenger's color or Wildcard. An exact color beats
    /// Wildcard, a higher priority beats a lower one of the same color, and ties keep the first
    /// found. For example, Wildcard priority 5 is replaced by an exact match with priority 0, which
    /// is replaced by another exact match with priority 2; a Wildcard found later never replaces an
    /// exact match.
    /// </summary>
    private Home GetAdjacentEmptyHome(Vector2i position, PassengerColor color)
    {
        Home result = null;

        foreach (Home home in level.GetPiecesAdjacentTo<Home>(position))
        {
            if (level.GetPieceAt<Passenger>(home.position))
            {
                continue;
            }

            if (home.color == color || home.color == PassengerColor.Wildcard)
            {
                if (result == null || (((home.color == color && result.color != color) || (home.priority > result.priority && home.color == result.color))))
                {
                    result = home;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Places the locomotive at progress and carriage i at progress - i - 1 along the path.
    /// </summary>
    private void UpdateTrainPieces(Train train)
    {
        int progress = train.progress;

        UpdateTrainPiece(train, train.locomotive, progress);

        Door door = level.GetPieceAt<Door>(train.locomotive.position);
        // When the locomotive reaches an inner exit door, the ambience and overlay music fade out.
        if (door && door.Type == DoorType.InnerExit)
        {
            music.FadeOut(music.ambience, sounds.ambienceFadeOutDuration);
            music.FadeOut(music.overlay, sounds.ambienceFadeOutDuration);
        }

        foreach (Carriage carriage in train.carriages)
        {
            progress -= 1;

            // The rider is looked up before the carriage moves, so it is found at its old cell and
            // then carried along.
            Passenger pass = level.GetPieceAt<Passenger>(carriage.position);

            UpdateTrainPiece(train, carriage, progress);

            if (pass)
            {
                pass.position = carriage.position;
                pass.direction = carriage.direction;
            }
        }
    }

    private void UpdateTrainPiece(Train train, Piece piece, float distance)
    {
        piece.position = train.path.GetPosition(distance);
        piece.direction = train.path.GetDirection(distance);

        Wormhole current = level.GetPieceAt<Wormhole>(piece.position);
        // The wormhole sound plays once, on the step before a piece enters a wormhole from a
        // normal cell.
        Wormhole next = level.GetPieceAt<Wormhole>(train.path.GetPosition(distance + 1));
        if (next && current == false)
        {
            sounds.Play(sounds.train_moving_into_wormhole, piece.audio);
        }
    }

    private void UpdateTrainTransform(Train train)
    {
        // Adds an offset based on the fraction of the current step to progress, so transforms move
        // smoothly between steps.
        float distance = train.progress + train.GetDistanceOffset(time - step);

        switch (state)
        {
            case SimulationState.Running:
                train.UpdateTransformFromPath(distance);
                break;
            case SimulationState.Intro:
                if (train.curve)
                {
                    // In the intro the curve is sampled at -distance because progress counts up
                    // from negative values; rotation faces from the point half a unit ahead toward
                    // the point half a unit behind, and each piece is lowered 0.3 along its own up
                    // axis.
                    train.locomotive.transform.rotation = Quaternion.LookRotation(GetPositionAlongCurve(train.curve, -distance - 0.5f) - GetPositionAlongCurve(train.curve, -distance + 0.5f), Vector3.up);
                    train.locomotive.transform.position = GetPositionAlongCurve(train.curve, -distance) - train.locomotive.transform.up * 0.3f;

                    foreach (Carriage carriage in train.carriages)
                    {
                        // Each carriage sits one unit behind the piece before it.
                        distance -= 1;

                        carriage.transform.rotation = Quaternion.LookRotation(GetPositionAlongCurve(train.curve, -distance - 0.5f) - GetPositionAlongCurve(train.curve, -distance + 0.5f), Vector3.up);
                        carriage.transform.position = GetPositionAlongCurve(train.curve, -distance) - carriage.transform.up * 0.3f;
                    }
                }
                break;
            case SimulationState.Outro:
                if (train.curve)
                {
                    // In the outro distance is used unnegated, with the sample points swapped so
                    // pieces face along the curve.
                    train.locomotive.transform.rotation = Quaternion.LookRotation(GetPositionAlongCurve(train.curve, distance + 0.5f) - GetPositionAlongCurve(train.curve, distance - 0.5f), Vector3.up);
                    train.locomotive.transform.position = GetPositionAlongCurve(train.curve, distance) - train.locomotive.transform.up * 0.3f;

                    foreach (Carriage carriage in train.carriages)
                    {
                        distance -= 1;

                        carriage.transform.rotation = Quaternion.LookRotation(GetPositionAlongCurve(train.curve, distance + 0.5f) - GetPositionAlongCurve(train.curve, distance - 0.5f), Vector3.up);
                        carriage.transform.position = GetPositionAlongCurve(train.curve, distance) - carriage.transform.up * 0.3f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// At or above -0.5 the spline is sampled at (distance + 0.5) / Length, so -0.5 maps to the
    /// start of the curve. Further below, the point lies on grid track beyond the curve.
    /// </summary>
    private Vector3 GetPositionAlongCurve(TrackCurve curve, float distance)
    {
        if (distance < -0.5f)
        {
            distance += 1;

            Vector2i direction = -curve.direction;
            Vector2i position = curve.position + direction;

            // E.g. -2.2 becomes -1.2 after the shift above, rounds to one whole cell walked, and
            // leaves finalDistance 0.2 within the last track.
            int steps = Mathf.RoundToInt(-distance);
            for (int i = 0; i < steps; ++i)
            {
                Track track = level.GetPieceAt<Track>(position);

                direction = track.GetOtherConnection(-direction);
                position += direction;
            }

            Track last = level.GetPieceAt<Track>(position);

            float finalDistance = -(steps + distance);

            // The track-local point is converted to world space through the track's parent and
            // lifted 0.3.
            return last.transform.parent.TransformPoint(last.GetPositionAlong(last.GetOtherConnection(-direction), finalDistance)) + Vector3.up * 0.3f;
        }

        return curve.spline.GetPoint((distance + 0.5f) / curve.Length);
    }

    private void CloseDoorBehindTrain(Train train)
    {
        // The rearmost piece is the last carriage, or the locomotive when there are none.
        Piece last = train.carriages.Count == 0 ? (Piece)train.locomotive : train.carriages[train.carriages.Count - 1];
        Door door = level.GetPieceAt<Door>(last.position);

        if (door)
        {
            door.Close();
        }
    }

    /// <summary>
    /// True when any locomotive has track that is not Partial two cells ahead in its facing
    /// direction.
    /// </summary>
    public bool CanATrainMove()
    {
        foreach (Locomotive locomotive in level.GetPieces<Locomotive>())
        {
            Vector2i position = locomotive.position;
            Vector2i direction = locomotive.direction;

            position += direction * 2;

            Track track = level.GetPieceAt<Track>(position);
            if (!track || track.type == TrackType.Partial)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only starts from Stopped; resets doors and saves every piece's state before the trains come
    /// in.
    /// </summary>
    public bool StartIntro(int length)
    {
        if (state != SimulationState.Stopped)
        {
            return false;
        }

        state = SimulationState.Intro;

        complete = false;
        doorsOpen = false;
        exiting = false;
        failed = false;

        step = 0;
        time = 0;

        foreach (Door door in level.GetPieces<Door>())
        {
            door.ResetToClosed();
        }

        foreach (Piece piece in level.GetPieces())
        {
            piece.SaveState();
        }

        foreach (Train train in trains)
        {
            Piece piece;

            if (train.carriages.Count == 0)
            {
                piece = train.locomotive;
            }
            else
            {
                piece = train.carriages[train.carriages.Count - 1];
            }

            // Looks up to three cells back from the rear piece for a TrackCurve; curveDistance is
            // the number of track cells crossed before it.
            Vector2i direction = piece.direction;
            Vector2i position = piece.position - direction;

            int curveDistance = 0;
            TrackCurve curve = null;

            for (int i = 0; i < 3; ++i)
            {
                Track track = level.GetPieceAt<Track>(position);
                if (track)
                {
                    direction = -track.GetOtherConnection(direction);
                    position -= direction;
                }
                else
                {
                    curve = level.GetPieceAt<TrackCurve>(position);
                    curveDistance = i;

                    break;
                }
            }

            if (curve)
            {
                train.curve = curve;
                train.curveDistance = curveDistance;

                // One intro length is shared by all trains and clamped so each whole train starts
                // on its curve, e.g. length 10, curve length 7.8 and 2 carriages give 7 - 2 = 5.
                int totalCurveDistance = Mathf.FloorToInt(train.curve.Length) - train.carriages.Count;
                if (totalCurveDistance < length)
                {
                    length = totalCurveDistance;
                }
            }
        }

        foreach (Train train in trains)
        {
            if (train.curve)
            {
                train.progress = -length;
                train.state = TrainState.Moving;

                train.locomotive.driver.Driving = true;
            }
            else
            {
                // Trains without a curve stay in place with the locomotive at index
                // carriages.Count.
                train.progress = train.carriages.Count;
            }
        }

        if (trains.Count > 0)
        {
            // The music fade follows only the first train.
            fadeMusicDuringIntro = StartCoroutine(FadeMusicDuringIntro(trains[0], length));
        }

        return true;
    }

    /// <summary>
    /// Sets menu volume to -distance / introLength, clamped to 0..1, so it falls from 1 to 0 as the
    /// first train's progress rises from -introLength to 0; e.g. length 5 at distance -2 gives 0.4.
    /// At zero the menu music stops. After the loop ends, either way, the level's ambience loop
    /// starts and fades in.
    /// </summary>
    private IEnumerator FadeMusicDuringIntro(Train train, float introLength)
    {
        while (state == SimulationState.Intro)
        {
            float distance = train.progress + train.GetDistanceOffset(time - step);
            if (distance < 0)
            {
                float t = Mathf.Clamp01(-distance / introLength);

                music.menu.Volume = t;
            }
            else
            {
                music.menu.audio.Stop();
                break;
            }

            yield return null;
        }

        int index = levels.GetIndexByFilename(gameObject.scene.name);

        Sounds.SoundsEntry ambience = sounds.music_level_ambience[levels.GetAmbienceIndex(index, true)];
        sounds.Loop(ambience, music.ambience.audio, true);

        music.FadeIn(music.ambience, sounds.ambienceFadeInDuration);
    }

    private void EndIntroIfReady()
    {
        if (state != SimulationState.Intro)
        {
            return;
        }

        // The intro ends only when every train has progress above zero and rests in Stopped_2.
        foreach (Train train in trains)
        {
            if (train.progress <= 0)
            {
                return;
            }

            if (train.state != TrainState.Stopped_2)
            {
                return;
            }
        }

        foreach (Train train in trains)
        {
            // Curves are cleared so the intro branches of UpdateTrainTransform and StepTrainOutro
            // no longer apply to them.
            train.curve = null;
        }

        foreach (Door door in level.GetPieces<Door>())
        {
            if (door.Type == DoorType.InnerEntry)
            {
                door.Open();
            }
        }

        state = SimulationState.Stopped;

        // Runs a start that StartSimulation deferred during the intro.
        if (startAfterIntro)
        {
            StartSimulation();
        }
    }

    /// <summary>
    /// Starts the outro once, after a completed run, unless credits are coming or the outro is
    /// prohibited.
    /// </summary>
    private void StartOutroIfReady()
    {
        if (state != SimulationState.Running)
        {
            return;
        }

        if (!complete)
        {
            return;
        }

        if (showCredits)
        {
            return;
        }

        if (outroProhibited)
        {
            return;
        }

        state = SimulationState.Outro;

        step = 0;
        time = 0;

        foreach (Train train in trains)
        {
            Vector2i direction = train.locomotive.direction;
            Vector2i position = train.locomotive.position + direction;

            // Looks up to three cells ahead of the locomotive for a curve; progress becomes
            // -(cells crossed + 1), e.g. -1 when the curve is next to the locomotive's cell.
            for (int i = 0; i < 3; ++i)
            {
                Track track = level.GetPieceAt<Track>(position);
                if (track)
                {
                    direction = track.GetOtherConnection(-direction);
                    position += direction;
                }
                else
                {
                    train.curve = level.GetPieceAt<TrackCurve>(position);
                    train.progress = -i - 1;

                    break;
                }
            }
        }

        int exitProgress =
            showCredits ? exitProgressBeforeShowingCredits :
            waitForMonolith ? exitProgressWhileRaisingMonolith :
            this.exitProgress;

        // Menu music fades in over 1 + (exitProgress + 3) / stepsPerSecond seconds, e.g. 1 + 8 / 5
        // = 2.6 s.
        int stepsAfterStart = exitProgress + 3;
        {
            sounds.Loop(sounds.music_menu, music.menu.audio, true);
            music.FadeIn(music.menu, 1 + stepsAfterStart / stepsPerSecond);
        }
    }

    private void EndOutroIfReady()
    {
        if (state != SimulationState.Outro)
        {
            return;
        }

        if (exiting)
        {
            return;
        }

        int exitProgress = showCredits ? exitProgressBeforeShowingCredits :
            waitForMonolith ? exitProgressWhileRaisingMonolith :
            this.exitProgress;

        // Only trains with a curve must reach the exit progress; the exiting flag makes game.Exit
        // run once.
        foreach (Train train in trains)
        {
            if (train.curve && train.progress < exitProgress)
            {
                return;
            }
        }

        exiting = true;

        game.Exit();
    }

    public bool StartSimulation()
    {
        // During the intro the start is deferred to EndIntroIfReady and reported as accepted.
        if (state == SimulationState.Intro)
        {
            startAfterIntro = true;
            return true;
        }

        if (state != SimulationState.Stopped)
        {
            return false;
        }

        state = SimulationState.Running;

        step = 0;
        time = 0;

        Time.timeScale = fastForward ? fastForwardTimeScale : 1;

        // State is saved again so StopSimulation restores the layout as it was at this start.
        foreach (Piece piece in level.GetPieces())
        {
            piece.SaveState();
        }

        foreach (Train train in trains)
        {
            Piece piece;

            if (train.carriages.Count == 0)
            {
                piece = train.locomotive;
            }
            else
            {
                piece = train.carriages[train.carriages.Count - 1];
            }

            // The path begins at the rear piece's cell and follows track forward through the train
            // and beyond.
            Vector2i position = piece.position;
            Vector2i direction = piece.direction;

            List<Piece> pieces = new List<Piece>();

            for (int i = 0; i < 1000; ++i)
            {
                Wormhole wormhole = level.GetPieceAt<Wormhole>(position);
                // A wormhole with a twin is added to the path, and the walk continues from the
                // cell beyond the twin in the same direction.
                if (wormhole)
                {
                    Wormhole twin = wormhole.Twin;
                    if (twin)
                    {
                        pieces.Add(wormhole);
                        position = twin.position + direction;
                    }
                }

                Track track = level.GetPieceAt<Track>(position);
                // The path ends at the first cell with no track or a Partial track, or after 1000
                // cells.
                if (!track || track.type == TrackType.Partial)
                {
                    break;
                }

                pieces.Add(track);

                direction = track.GetOtherConnection(-direction);
                position += direction;
            }

            train.path = new TrainPath(pieces);

            // With the path starting at the rear, progress = carriages.Count puts the locomotive
            // at that index; e.g. 2 carriages sit at 0 and 1 and the locomotive at 2.
            train.progress = train.carriages.Count;
            train.state = TrainState.Stopped_2;

            // Stepping at once lets each train try boarding and departure in the first step,
            // without waiting for Update.
            StepTrain(train);
        }

        sounds.Play(sounds.level_start, audio);
        sounds.Loop(sounds.music_play_overlay, music.overlay.audio, true);
        music.FadeIn(music.overlay, sounds.overlayFadeInDuration);
        music.FadeTo(music.ambience, sounds.ambienceVolumeWhilePlaying, sounds.overlayFadeInDuration);

        onStart.Invoke();

        return true;
    }

    /// <summary>
    /// Always resets the time scale and cancels a deferred start; an intro in progress keeps
    /// running and the call reports true.
    /// </summary>
    public bool StopSimulation()
    {
        Time.timeScale = 1;

        startAfterIntro = false;

        if (state == SimulationState.Intro)
        {
            return true;
        }

        if (state == SimulationState.Stopped)
        {
            return false;
        }

        state = SimulationState.Stopped;

        foreach (Piece piece in level.GetPieces())
        {
            // Restores the state saved at the last start, puts each piece back under the level
            // container and silences it.
            piece.RestoreState();

            piece.transform.parent = level.container;
            piece.SetTransformFromState();
            piece.audio.Stop();
        }

        level.SetPassengersRotation();
        level.UpdatePlatforms();

        foreach (Train train in trains)
        {
            train.path = null;
            train.locomotive.driver.Reset();
        }

        bounces.Clear();

        complete = false;
        doorsOpen = false;
        failed = false;
        // Set on the field directly, so the setter's time-scale change does not run.
        fastForward = false;

        CancelInvoke("DoOpenDoors");

        foreach (Door door in level.GetPieces<Door>())
        {
            door.ShowRedLights();
        }

        music.FadeOut(music.overlay, sounds.overlayFadeOutDuration);
        music.FadeTo(music.ambience, 1, sounds.overlayFadeOutDuration);

        return true;
    }

    public bool ShouldHide(Locomotive locomotive)
    {
        foreach (Train train in trains)
        {
            if (train.locomotive != locomotive)
            {
                continue;
            }

            return ShouldHideAtProgress(train.progress);
        }

        return false;
    }

    /// <summary>
    /// Carriage i is checked at progress - i - 1, its place behind the locomotive.
    /// </summary>
    public bool ShouldHide(Carriage carriage)
    {
        foreach (Train train in trains)
        {
            int carriageIndex = train.carriages.IndexOf(carriage);
            if (carriageIndex == -1)
            {
                continue;
            }

            return ShouldHideAtProgress(train.progress - carriageIndex - 1);
        }

        return false;
    }

    /// <summary>
    /// In the intro a piece is hidden while below -0.5; in the outro it is hidden once above -3,
    /// e.g. a locomotive at -1 is hidden while its third carriage, at -4, is not.
    /// </summary>
    private bool ShouldHideAtProgress(float progress)
    {
        if (state == SimulationState.Intro)
        {
            return progress < -0.5f;
        }

        if (state == SimulationState.Outro && progress > -3)
        {
            return true;
        }

        return false;
    }

    public void MonolithIsRising()
    {
        waitForMonolith = true;
    }

    public void GoingToShowCredits()
    {
        showCredits = true;
    }

    public void AllowOutro()
    {
        outroProhibited = false;
    }

    public void ProhibitOutro()
    {
        outroProhibited = true;
    }

    /// <summary>
    /// Serializable UnityEvent subclasses let these events with arguments be wired in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class CarriageEvent : UnityEvent<Carriage>
    {
    }

    [System.Serializable]
    public class PassengerCarriageEvent : UnityEvent<Passenger, Carriage>
    {
    }

    [System.Serializable]
    public class PassengerHomeEvent : UnityEvent<Passenger, Home>
    {
    }
}
