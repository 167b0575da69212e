/*
 * Drives the secret progression of the final level from the saved Progress state. On startup, once
 * progress has loaded, it raises the secret obstacles for each condition the player has met. It
 * then adds them to the level and clears any track under them. During play it records which
 * passenger boarded first. On completion it uses the first boarder and the slime state of the
 * first carriage to record the next condition, raise obstacles, lower the solution displays, or
 * run the camera-and-warp secret ending that hands off to the credits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

[RequireComponent(typeof(Level), typeof(Simulator))]
public class FinalLevel : MonoBehaviour
{
	AutoSizeCamera autoSize;
	Game game;
	Level level;
	Simulator simulator;
	LevelUI ui;
	Progress progress;
	
	/// <summary>
	/// Cleared by OnStart on each run and set only by the first boarding, so GetConditionMet judges
	/// that run's first boarder.
	/// </summary>
	Passenger firstPassengerBoarded;
	
	public float durationForCameraZoom;
	public float delayBeforeSecretEnding;
	public float delayBetweenLightingObstacles;
	public float delayBetweenObstaclesAndDisplays;
	public float delayBetweenWarpingDisplays;
	
	public SecretObstacle[] obstaclesForOuterFourPassengers;
	public SecretObstacle[] obstaclesForFirstCarriageSlimed;
	public SecretObstacle[] obstaclesForOther;
	
	/// <summary>
	/// None (-1) marks a stage with no recorded condition; the other values pick one of the three
	/// obstacle arrays.
	/// </summary>
	public enum SecretObstacleRaiseCondition
	{
		None = -1,
		OuterFourPassengers = 0,
		FirstCarriageSlimed = 1,
		Other = 2
	};
	
	public Passenger[] outerFourPassengers;
	public Carriage firstCarriage;
	
	public SecretSolutionDisplay[] secretSolutionDisplays;
	
	public TrackCurve regularTrackCurve;
	public TrackCurve creditsTrackCurve;
	
	/// <summary>
	/// Filled in activation order by ActivateSecretObstacle; SecretEnding lights these obstacles in
	/// that same order.
	/// </summary>
	List<SecretObstacle> activeObstacles;

	void Awake()
	{
		autoSize = FindObjectOfType<AutoSizeCamera>();
		
		game = GetComponent<Game>();
		level = GetComponent<Level>();
		simulator = GetComponent<Simulator>();
		ui = FindObjectOfType<LevelUI>();
		
		activeObstacles = new List<SecretObstacle>();
	}
	
	void OnEnable()
	{
		simulator.onStart.AddListener(OnStart);
		simulator.onPassengerBoarded.AddListener(OnPassengerBoarded);
		simulator.onComplete.AddListener(OnComplete);
	}

	void OnDisable()
	{
		simulator.onStart.RemoveListener(OnStart);
		simulator.onPassengerBoarded.RemoveListener(OnPassengerBoarded);
		simulator.onComplete.RemoveListener(OnComplete);
	}

	void Start()
	{
		progress = FindObjectOfType<Progress>();
		
		// Setup reads saved progress, so it waits until progress has loaded, polling once per
		// frame if needed.
		if (progress.Loaded)
		{
			Setup();
		}
		else
		{
			StartCoroutine(SetupWhenReady());
		}
	}
	
	IEnumerator SetupWhenReady()
	{
		while (!progress.Loaded)
		{
			yield return null;
		}
		
		Setup();
	}
	
	void Setup()
	{
		RaiseSecretObstacles();
	}
	
	void RaiseSecretObstacles()
	{
		// Once the four-monolith ending is done, the solution displays are hidden and no obstacles
		// are raised.
		if (progress.HasCompletedFinalLevelWithFourMonoliths())
		{
			foreach (SecretSolutionDisplay display in secretSolutionDisplays)
			{
				display.transform.parent.gameObject.SetActive(false);
			}
			
			return;
		}
		
		if (!progress.HasUnlockedFinalLevelTwoMonoliths())
		{
			return;
		}
		
		SecretObstacleRaiseCondition firstConditionMet = progress.FinalLevelFirstConditionMet;
		if (firstConditionMet == SecretObstacleRaiseCondition.None)
		{
			return;
		}
		
		// On the first visit after a stage unlocks, obstacles rise with animation and the intro is
		// marked shown and saved. On later visits they appear already raised.
		if (progress.ShouldIntroFinalLevelTwoMonoliths())
		{
			RaiseSecretObstaclesForCondition(firstConditionMet);
			progress.ShowedIntroForFinalLevelTwoMonoliths();
			progress.Save();
		}
		else
		{
			InstantlyRaiseSecretObstaclesForCondition(firstConditionMet);
		}
		
		if (!progress.HasUnlockedFinalLevelFourMonoliths())
		{
			return;
		}
		
		SecretObstacleRaiseCondition secondConditionMet = progress.FinalLevelSecondConditionMet;
		if (secondConditionMet == SecretObstacleRaiseCondition.None)
		{
			return;
		}
		
		if (progress.ShouldIntroFinalLevelFourMonoliths())
		{
			RaiseSecretObstaclesForCondition(secondConditionMet);
			progress.ShowedIntroForFinalLevelFourMonoliths();
			progress.Save();
		}
		else
		{
			InstantlyRaiseSecretObstaclesForCondition(secondConditionMet);
		}
		
		// The credits track replaces the regular one only when both stages' obstacles are in
		// place.
		regularTrackCurve.gameObject.SetActive(false);
		creditsTrackCurve.gameObject.SetActive(true);
	}
	
	SecretObstacle[] GetSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
	{
		switch (condition)
		{
			case SecretObstacleRaiseCondition.OuterFourPassengers:
				return obstaclesForOuterFourPassengers;
			
			case SecretObstacleRaiseCondition.FirstCarriageSlimed:
				return obstaclesForFirstCarriageSlimed;
			
			case SecretObstacleRaiseCondition.Other:
				return obstaclesForOther;
		}
		
		// None or any unlisted value yields null, which both raise methods treat as nothing to
		// raise.
		return null;
	}
	
	void InstantlyRaiseSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
	{
		SecretObstacle[] obstacles = GetSecretObstaclesForCondition(condition);
		if (obstacles == null)
		{
			return;
		}
		
		foreach (SecretObstacle obstacle in obstacles)
		{
			ActivateSecretObstacle(obstacle);
			obstacle.ResetToRaised();
		}
	}
	
	void RaiseSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
	{
		SecretObstacle[] obstacles = GetSecretObstaclesForCondition(condition);
		if (obstacles == null)
		{
			return;
		}
		
		foreach (SecretObstacle obstacle in obstacles)
		{
			ActivateSecretObstacle(obstacle);
			obstacle.Raise();
		}
	}
	
	void ActivateSecretObstacle(SecretObstacle obstacle)
	{
		obstacle.gameObject.SetActive(true);
		// Direction and position are computed and the state saved before the obstacle joins the
		// level. Any track at its position is then removed so the obstacle takes that cell.
		obstacle.direction = obstacle.CalculateDirection();
		obstacle.position = obstacle.CalculatePosition();
		obstacle.SaveState();
		level.Add(obstacle);
		level.RemoveAllTrackOverlapping(obstacle.position);
		activeObstacles.Add(obstacle);
	}
	
	void OnStart()
	{
		firstPassengerBoarded = null;
	}
	
	void OnPassengerBoarded(Passenger passenger, Carriage carriage)
	{
		if (firstPassengerBoarded == null)
		{
			firstPassengerBoarded = passenger;
		}
	}
	
	void OnComplete()
	{
		// Completions move through stages: four-monolith ending done, then four-monolith intro
		// shown, then two-monolith intro shown, then first stage. Only the first matching branch
		// runs.
		if (progress.HasCompletedFinalLevelWithFourMonoliths())
		{
			return;
		}
		
		if (progress.HasShownIntroForFinalLevelFourMonoliths())
		{
			progress.CompletedFinalLevelWithFourMonoliths();
			progress.Save();
			
			// The simulator's own outro is blocked and the return button hidden; SecretEnding
			// calls AllowOutro when it finishes.
			simulator.ProhibitOutro();
			ui.returnToLevelSelect.gameObject.SetActive(false);
			StartCoroutine(SecretEnding());
			return;
		}
		
		SecretObstacleRaiseCondition conditionMet = GetConditionMet();
		
		if (progress.HasShownIntroForFinalLevelTwoMonoliths())
		{
			progress.FinalLevelSecondConditionMet = conditionMet;
			progress.CompletedFinalLevelWithTwoMonoliths();
			progress.Save();
			
			float delay = 0f;
			foreach (SecretSolutionDisplay display in secretSolutionDisplays)
			{
				// Delays grow as 1, 2, 3… per display, so with three displays they lower at 1, 2
				// and 3.
				display.Lower(++delay, simulator.stepsPerSecond);
			}
			
			simulator.MonolithIsRising();
			return;
		}
		
		progress.FinalLevelFirstConditionMet = conditionMet;
		
		// Both checks must pass to raise obstacles right away; the recorded condition is saved
		// either way.
		if (progress.HasUnlockedFinalLevelTwoMonoliths())
		if (progress.ShouldIntroFinalLevelTwoMonoliths())
		{
			RaiseSecretObstaclesForCondition(conditionMet);
			
			simulator.MonolithIsRising();
			progress.ShowedIntroForFinalLevelTwoMonoliths();
		}
		
		progress.Save();
	}
	
	SecretObstacleRaiseCondition GetConditionMet()
	{
		// The first-boarder check comes first, so a run meeting both conditions counts as
		// OuterFourPassengers.
		if (outerFourPassengers.Contains(firstPassengerBoarded))
		{
			return SecretObstacleRaiseCondition.OuterFourPassengers;
		}
		
		if (firstCarriage.Slimy)
		{
			return SecretObstacleRaiseCondition.FirstCarriageSlimed;
		}
		
		return SecretObstacleRaiseCondition.Other;
	}
	
	IEnumerator SecretEnding()
	{
		autoSize.interactable = false;
		// Input to the camera is disabled so the zoom to scale 0.75 at the origin plays
		// uninterrupted.
		autoSize.ResetToScaleAndOffset(0.75f, Vector2.zero, durationForCameraZoom, Ease.InOutQuad);
		
		yield return new WaitForSeconds(delayBeforeSecretEnding);
		
		float cumulativeDelayBetweenLightingObstacles = 0f;
		foreach (SecretObstacle obstacle in activeObstacles)
		{
			// Staggered delays, e.g. with 0.2 between and three obstacles: 0, 0.2, 0.4, leaving
			// the running total at 0.6.
			obstacle.LightAndWarp(cumulativeDelayBetweenLightingObstacles);
			cumulativeDelayBetweenLightingObstacles += delayBetweenLightingObstacles;
		}
		
		float cumulativeDelayBetweenWarpingDisplays = delayBetweenObstaclesAndDisplays + cumulativeDelayBetweenLightingObstacles;
		foreach (SecretSolutionDisplay display in secretSolutionDisplays)
		{
			// The gap is added before each warp, so even the first display waits one extra
			// delayBetweenWarpingDisplays after the obstacles.
			cumulativeDelayBetweenWarpingDisplays += delayBetweenWarpingDisplays;
			display.Warp(cumulativeDelayBetweenWarpingDisplays);
		}
		
		// Waits out any zoom still running, e.g. a 3 s zoom with a 1 s delay waits 2 s more before
		// the credits.
		float remainingZoomTime = durationForCameraZoom - delayBeforeSecretEnding;
		if (remainingZoomTime > 0f)
		{
			yield return new WaitForSeconds(remainingZoomTime);
		}
		
		Credits.warp = true;
		
		game.GoingToShowCredits();
		simulator.AllowOutro();
	}
}
