/*
 * Runs the game's code on the engine in stubs/ and checks what it posts and how its enemies move.
 * The constructor runs before each test: it loads an empty level, resets the platform and ad
 * flags, and adds one listener per NotificationType that appends every post to posted, in order. A
 * test builds its scene through Program, advances time in fixed steps of 0.02 s and asserts on
 * positions, speeds and notes. The center keeps the listeners of earlier tests, which fill only
 * their own lists, so each test reads just its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// NotificationCenter.defaultCenter and the engine stand-in are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of JOBS.md, then the rules they rest on; each starts from a fresh level.
/// </summary>
public class JobTests {

	NotificationCenter center = NotificationCenter.defaultCenter;
	List<Notification> posted = new List<Notification>();
	EnemyPool pool;

	public JobTests()
	{
		// This removes every root left by the previous test; the coroutines of those objects are
		// dropped at the next FixedStep, since their owners are no longer active in the hierarchy.
		Application.LoadLevel("GamePlay");
		Application.platform = RuntimePlatform.WindowsPlayer;
		AppEventHandler.rewardedVideoLoaded = false;
		AppEventHandler.rewardedAdShown = false;
		foreach (NotificationType type in Enum.GetValues(typeof(NotificationType)))
		{
			center.addListener(posted.Add, type);
		}
	}

	List<Notification> Posted(NotificationType type)
	{
		return posted.Where(note => note.type == type).ToList();
	}

	void StartGamePlay()
	{
		pool = Program.BuildGamePlay();
		Program.Steps(1);
	}

	EnemyBehaviour Spawn(NotificationType type = NotificationType.OnSpawnEnemy)
	{
		// Taking the enemies that are active now but were not before also catches a recycled enemy
		// spawned again; FirstOrDefault gives null when no new one appeared, as when five are
		// already active.
		var before = Program.Enemies();
		center.postNotification(new Notification(type));
		Program.Steps(1);
		return Program.Enemies().Except(before).FirstOrDefault();
	}

	void StepUntil(Func<bool> done)
	{
		for (int steps = 0; !done(); ++steps)
		{
			// 2000 steps are 40 s of game time; past that the test fails instead of looping
			// forever.
			Assert.True(steps < 2000);
			Time.FixedStep();
		}
	}

	// Killed, recycled below y -15, then spawned again.
	EnemyBehaviour Reused()
	{
		var enemy = Spawn();
		enemy.ReceiveDamage(pool.HitPoints);
		StepUntil(() => !enemy.gameObject.activeSelf);
		// Each check posts a spawn and steps once, so enemies keep spawning until the recycled one
		// is picked again.
		StepUntil(() => Spawn() == enemy);
		return enemy;
	}

	[Fact]
	public void SpawnOneEnemyInALaneRunningAtThePoolSpeedUntilThePoolIsFull()
	{
		StartGamePlay();
		var enemy = Spawn();

		Assert.Equal(90, enemy.transform.position.z);
		Assert.Contains(enemy.transform.position.x, new[] { -2f, 0f, 2f });
		Assert.Equal(pool.EnemiesActualSpeed, enemy.Speed);
		Assert.Equal("Gallop", enemy.EnemyAnimationComponent.crossFadedClip);
		Program.Steps(10);
		Assert.True(enemy.transform.position.z < 90);
		for (int i = 0; i < 5; ++i)
		{
			Spawn();
		}
		// Six spawns were asked for, one before and five here, but only five enemies are active at
		// once.
		Assert.Equal(5, Program.Enemies().Length);
	}

	[Fact]
	public void SpawnAPairInTwoLanesOrOneWhenOnlyOneIsFree()
	{
		StartGamePlay();
		for (int i = 0; i < 10; ++i)
		{
			center.postNotification(new Notification(NotificationType.OnSpawnMultipleEnemies));
			var pair = Program.Enemies();
			Assert.Equal(2, pair.Length);
			Assert.NotEqual(pair[0].transform.position.x, pair[1].transform.position.x);
			// Deactivating the pair frees both, so the next post can spawn two again; ten rounds
			// give the lane choice more chances to repeat a lane.
			Array.ForEach(pair, enemy => enemy.gameObject.SetActive(false));
		}
		for (int i = 0; i < 4; ++i)
		{
			Spawn();
		}
		// Four are active, so the pair adds only one and the count reaches five.
		Spawn(NotificationType.OnSpawnMultipleEnemies);
		Assert.Equal(5, Program.Enemies().Length);
	}

	[Fact]
	public void SpeedUpEasesActiveEnemiesOverASecondAtOnceWhileTouchedAndRaisesHitSpeeds()
	{
		StartGamePlay();
		var enemy = Spawn();
		center.postNotification(new FloatNotification(NotificationType.OnSpeedUp, 5));

		Assert.Equal(15, pool.EnemiesActualSpeed);
		Program.Steps(25);
		// After 25 steps, 0.5 s, the eased speed is partway; after 55 steps, 1.1 s, it is within
		// 0.2 of 15.
		Assert.InRange(enemy.FinalSpeed, 12, 13);
		Program.Steps(30);
		Assert.InRange(enemy.FinalSpeed, 14.8f, 15);
		Assert.Equal(15, Spawn().Speed);

		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
		center.postNotification(new FloatNotification(NotificationType.OnSpeedUp, 5));
		Program.Steps(1);
		// While the screen is touched, the speed-up reaches Speed within one step: 15 + 5 = 20.
		Assert.Equal(20, enemy.Speed);

		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, false));
		enemy.HitPlayer();
		Program.Steps(50);
		// Fifty steps after the hit the speed is about 15, which is 10 above the 5 the hit test
		// sees 49 steps after a hit at the start speed: both speed-ups of 5 carried into the hit
		// speeds.
		Assert.InRange(enemy.FinalSpeed, 15, 15.2f);
	}

	[Fact]
	public void TouchEasesToTheCapAndReleaseFallsBackAndLaterSpawnsInheritIt()
	{
		StartGamePlay();
		var enemy = Spawn();
		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));

		Program.Steps(10);
		Assert.InRange(enemy.FinalSpeed, 15, 24);
		Program.Steps(45);
		Assert.InRange(enemy.FinalSpeed, 24.9f, enemy.MaxSpeedLimiter);
		Assert.True(Spawn().TouchedScreen);

		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, false));
		Program.Steps(1);
		// Release drops the speed straight back to the start speed of 10 within one step, without
		// easing.
		Assert.Equal(10, enemy.FinalSpeed);
		Assert.False(Spawn().TouchedScreen);
	}

	[Fact]
	public void EnemyInLineAndRangeFiresThreeVolleysFromItsGunsWithFlamesForTheCooldown()
	{
		StartGamePlay();
		center.postNotification(new Notification(NotificationType.OnSpawnMultipleEnemies));
		var shooter = Program.Enemies()[0];
		GameObject.FindGameObjectWithTag("Player").transform.position = new Vector3(shooter.transform.position.x, 0, 0);
		var body = shooter.GetComponent<Rigidbody>();

		float speedBefore;
		// The speed is read before each step, so when a volley is posted, speedBefore holds the
		// speed going into the step that fired it; the bullets go at 1.5 times that.
		do
		{
			speedBefore = -body.velocity.z;
			Time.FixedStep();
		} while (Posted(NotificationType.OnSpawnBullets).Count == 0);
		var volley = (BulletNotification)Posted(NotificationType.OnSpawnBullets)[0];
		Assert.Equal(shooter.LeftGun.position.x, volley.firstPoint.x);
		Assert.Equal(shooter.RightGun.position.x, volley.secondPoint.x);
		Assert.Equal(speedBefore * 1.5f, volley.speed, 3);
		Assert.True(shooter.LeftFire.enableEmission && shooter.RightFire.enableEmission);
		// After 38 more steps, 0.76 s, the flames are still on and no second volley has come.
		Program.Steps(38);
		Assert.True(shooter.LeftFire.enableEmission);
		Assert.Single(Posted(NotificationType.OnSpawnBullets));

		StepUntil(() => !shooter.gameObject.activeSelf);
		Assert.False(shooter.LeftFire.enableEmission || shooter.RightFire.enableEmission);
		var volleys = Posted(NotificationType.OnSpawnBullets).Cast<BulletNotification>().ToList();
		Assert.Equal(3, volleys.Count);
		// All three volleys were fired between z 80 and 10, from the shooter's own lane, 0.5 left
		// of its x, where LeftGun is placed.
		Assert.All(volleys, shot => Assert.InRange(shot.firstPoint.z, 10, 80));
		Assert.All(volleys, shot => Assert.Equal(shooter.transform.position.x - 0.5f, shot.firstPoint.x));
	}

	[Fact]
	public void DamageKillsAtZeroOnceAndTheEnemyExplodesFallsAndSplashesOnce()
	{
		StartGamePlay();
		var enemy = Spawn();
		enemy.ReceiveDamage(pool.HitPoints - 1);
		Assert.Empty(Posted(NotificationType.OnEnemyDestroyed));
		enemy.ReceiveDamage(1);
		enemy.ReceiveDamage(1);

		var destroyed = Assert.Single(Posted(NotificationType.OnEnemyDestroyed));
		Assert.Equal(enemy.transform.position, ((Vector3Notification)destroyed).varVector3);
		Assert.True(enemy.Fire.emit);
		Assert.Equal(enemy.transform.position, GameObject.Find("Explosion(Clone)").transform.position);
		Assert.False(enemy.ShadowTexture.activeSelf || enemy.LeftFire.enableEmission);
		Program.Steps(1);
		Assert.True(enemy.GetComponent<Rigidbody>().velocity.y > 5);
		StepUntil(() => GameObject.Find("WaterSplash(Clone)") != null);
		var splash = GameObject.Find("WaterSplash(Clone)");
		Assert.True(enemy.transform.position.y < -4);
		Assert.Equal(-3.8f, splash.transform.position.y);
		// Destroy removes the splash at once, so the check below finds a second splash only if one
		// was made before the enemy is recycled.
		UnityEngine.Object.Destroy(splash);
		StepUntil(() => !enemy.gameObject.activeSelf);
		Assert.Null(GameObject.Find("WaterSplash(Clone)"));

		var quiet = Spawn();
		quiet.EnemyExplodeWhenDead = false;
		quiet.ReceiveDamage(pool.HitPoints);
		Assert.Equal("Dead", quiet.EnemyAnimationComponent.crossFadedClip);
		Assert.False(quiet.ShadowTexture.activeSelf);
		Assert.False(quiet.GetComponent<Rigidbody>().useGravity);
	}

	[Fact]
	public void HitSlowsToBackHitSpeedThenEasesToSideHitSpeedIgnoringHitsDuringRecovery()
	{
		StartGamePlay();
		var enemy = Spawn();
		Program.Steps(50);
		enemy.HitPlayer();

		Program.Steps(49);
		Assert.InRange(enemy.FinalSpeed, 5, 5.1f);
		Program.Steps(10);
		// This hit comes 59 steps, 1.18 s, after the first, during recovery, and leaves the easing
		// toward about 10 unchanged.
		enemy.HitPlayer();
		Program.Steps(30);
		Assert.InRange(enemy.FinalSpeed, 9.5f, 10);
		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
		Program.Steps(10);
		// A touch during recovery does not act at once: the speed is under 10.1 after 10 steps and
		// above 15 only after 40.
		Assert.True(enemy.FinalSpeed < 10.1f);
		Program.Steps(30);
		Assert.True(enemy.FinalSpeed > 15);
	}

	[Fact]
	public void PlayerDestroyedMakesEveryEnemyIncludingAReusedOneStopShootingIdleAndStop()
	{
		StartGamePlay();
		var reused = Reused();
		// The player is in the reused enemy's lane, so only the destroyed post keeps it from
		// shooting over these 300 steps, 6 s.
		GameObject.FindGameObjectWithTag("Player").transform.position = reused.transform.position;
		center.postNotification(new Notification(NotificationType.OnPlayerDestroyed));

		Program.Steps(300);
		Assert.Empty(Posted(NotificationType.OnSpawnBullets));
		Assert.Contains(reused, Program.Enemies());
		Assert.All(Program.Enemies(), enemy => Assert.Equal("Idle", enemy.EnemyAnimationComponent.crossFadedClip));
		Assert.All(Program.Enemies(), enemy => Assert.InRange(enemy.GetComponent<Rigidbody>().velocity.z, -0.05f, 0));
	}

	[Fact]
	public void RecycledEnemyStopsListensNoMoreAndComesBackWhole()
	{
		StartGamePlay();
		var enemy = Spawn();
		// This is beyond the recycling point, so one step deactivates the enemy and zeroes its
		// velocity.
		enemy.transform.position = new Vector3(0, 0, -20.5f);
		Program.Steps(1);
		Assert.False(enemy.gameObject.activeSelf);
		Assert.Equal(Vector3.zero, enemy.GetComponent<Rigidbody>().velocity);
		center.postNotification(new FloatNotification(NotificationType.OnSpeedUp, 3));
		// SpeedIncrement stays 5 although 3 was posted, because the recycled enemy no longer takes
		// OnSpeedUp.
		Assert.Equal(5, enemy.SpeedIncrement);

		enemy = Reused();
		Assert.True(enemy.ShadowTexture.activeSelf);
		Assert.Equal("Gallop", enemy.EnemyAnimationComponent.crossFadedClip);
		Assert.Equal(RigidbodyConstraints.FreezeRotation, enemy.GetComponent<Rigidbody>().constraints);
		Assert.False(enemy.GetComponent<Rigidbody>().useGravity);
		GameObject.FindGameObjectWithTag("Player").transform.position = enemy.transform.position;
		StepUntil(() => Posted(NotificationType.OnSpawnBullets).Count > 0);
		enemy.ReceiveDamage(pool.HitPoints - 1);
		// Only the first kill is counted: health came back whole on reuse, so HitPoints - 1 damage
		// leaves the enemy alive.
		Assert.Single(Posted(NotificationType.OnEnemyDestroyed));
	}

	[Fact]
	public void ForceSidePushesRight()
	{
		StartGamePlay();
		var enemy = Spawn();
		enemy.ForceSide();
		Program.Steps(1);
		// The push gives 0.8 in x, and the step's drag scales it by 0.98, so velocity.x is 0.784
		// to four places.
		Assert.Equal(0.8f * 0.98f, enemy.GetComponent<Rigidbody>().velocity.x, 4);
	}

	[Fact]
	public void PlayAgainRebuildsTheEnemiesInactiveUnderGameLogicAtTheStartSpeed()
	{
		StartGamePlay();
		var old = Spawn();
		center.postNotification(new FloatNotification(NotificationType.OnSpeedUp, 5));
		center.postNotification(new Notification(NotificationType.OnPressedPlayAgain));

		Assert.False(old);
		var fresh = GameObject.Find("GameLogic").transform.GetComponentsInChildren<EnemyBehaviour>(true);
		Assert.Equal(5, fresh.Length);
		Assert.All(fresh, enemy => Assert.False(enemy.gameObject.activeSelf));
		Assert.Equal(10, Spawn().Speed);
	}

	[Fact]
	public void GameOverButtonsPostOnDesktopAndAClickWithNoTouchDoesNothing()
	{
		Program.BuildGameOver();
		Program.Steps(1);
		GameObject.Find("PlayAgain").SendMessage("OnClick");
		Assert.Empty(posted);

		UICamera.Click(GameObject.Find("PlayAgain"));
		UICamera.Click(GameObject.Find("ReturnToMenu"));
		Assert.Equal(new[] { NotificationType.OnPressedPlayAgain, NotificationType.OnPressedReturnToMenu }, posted.Select(note => note.type));
	}

	[Fact]
	public void OnMobilePlayAgainWaitsForTheRewardedVideo()
	{
		Program.BuildGameOver();
		Program.Steps(1);
		Application.platform = RuntimePlatform.Android;
		UICamera.Click(GameObject.Find("PlayAgain"));
		// On Android with no rewarded video loaded, one post with false comes and no ad is shown.
		Assert.False(((BoolNotification)Assert.Single(posted)).varBool);
		Assert.False(AppEventHandler.rewardedAdShown);

		posted.Clear();
		AppEventHandler.rewardedVideoLoaded = true;
		UICamera.Click(GameObject.Find("PlayAgain"));
		Assert.True(AppEventHandler.rewardedAdShown);
		Program.Steps(4);
		Assert.Empty(posted);
		// The OnVideoShown post comes on the fifth step after the click, 0.1 s later, not on the
		// fourth.
		Program.Steps(1);
		Assert.True(((BoolNotification)Assert.Single(Posted(NotificationType.OnVideoShown))).varBool);
	}

	[Fact]
	public void HowToPlayTakesAnyClickPlaysTheSoundAndLoadsGamePlay()
	{
		Application.LoadLevel("HowToPlay");
		SingletonPlayerPref.Instance.ShouldFadeIn = true;
		var click = Program.BuildHowToPlay();
		Program.Steps(1);
		UICamera.Click(new GameObject("Anywhere"));

		Assert.True(click.isPlaying);
		Assert.False(SingletonPlayerPref.Instance.ShouldFadeIn);
		Assert.Null(UICamera.genericEventHandler);
		Assert.Equal("GamePlay", Application.loadedLevelName);
		// The click's AudioSource converts to false: its own click loaded GamePlay, and LoadLevel
		// destroyed the screen.
		Assert.False(click);
	}

	[Fact]
	public void PostReachesListenersInOrderSurvivingRemovalsAndSkippingRemovedOnes()
	{
		var calls = new List<string>();
		NotificationCenter.OnNotificationDelegate last = note => calls.Add("last");
		NotificationCenter.OnNotificationDelegate remover = null;
		remover = note => {
			calls.Add("remover");
			center.removeListener(remover, NotificationType.OnVideoShown);
			center.removeListener(last, NotificationType.OnVideoShown);
		};
		center.addListener(note => calls.Add("first"), NotificationType.OnVideoShown);
		center.addListener(remover, NotificationType.OnVideoShown);
		center.addListener(note => calls.Add("third"), NotificationType.OnVideoShown);
		center.addListener(last, NotificationType.OnVideoShown);

		center.postNotification(new Notification(NotificationType.OnVideoShown));
		center.postNotification(new Notification(NotificationType.OnVideoShown));
		// On the first post, remover takes itself and last out; third still runs from the copied
		// array, and last is skipped. The second post reaches only first and third.
		Assert.Equal(new[] { "first", "remover", "third", "first", "third" }, calls);
	}
}
