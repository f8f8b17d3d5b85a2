// The start: plays Unity's part with the stand-ins of stubs/ (builds the scenes in code, runs fixed
// steps, delivers clicks) and prints what the game's code does.
using System;
using UnityEngine;

public static class Program {

	static void Main()
	{
		// The center is one static instance, and LoadLevel only removes GameObjects. So these
		// listeners, added once before any scene, print posts from all three scenes below.
		NotificationCenter center = NotificationCenter.defaultCenter;
		center.addListener(note => {
			var volley = (BulletNotification)note;
			Console.WriteLine("  OnSpawnBullets from " + volley.firstPoint + " and " + volley.secondPoint + " at speed " + volley.speed.ToString("F1"));
		}, NotificationType.OnSpawnBullets);
		center.addListener(note => Console.WriteLine("  OnEnemyDestroyed at " + ((Vector3Notification)note).varVector3), NotificationType.OnEnemyDestroyed);
		foreach (NotificationType type in new[] { NotificationType.OnPressedPlayAgain, NotificationType.OnPressedReturnToMenu, NotificationType.OnVideoShown })
		{
			// Only a note posted as a BoolNotification has its flag printed; the other types print
			// their name alone.
			center.addListener(note => Console.WriteLine("  " + note.type + (note is BoolNotification ? " " + ((BoolNotification)note).varBool : "")), type);
		}

		Application.LoadLevel("GamePlay");
		EnemyPool pool = BuildGamePlay();
		// This first FixedStep calls Start on the behaviours already active, the pool's included,
		// before the spawn is posted; the inactive prefab's behaviour is not started.
		Steps(1);
		center.postNotification(new Notification(NotificationType.OnSpawnMultipleEnemies));
		Steps(1);
		EnemyBehaviour[] enemies = Enemies();
		// The player runs in the first enemy's lane, so that enemy lines up to shoot.
		GameObject.FindGameObjectWithTag("Player").transform.position = new Vector3(enemies[0].transform.position.x, 0, 0);
		Print("pair spawned; the player moves into the first one's lane");

		center.postNotification(new FloatNotification(NotificationType.OnSpeedUp, 5));
		// At 0.02 s a step, 60 steps are 1.2 s of game time.
		Steps(60);
		Print("speed-up of 5 (pool speed now " + pool.EnemiesActualSpeed + ")");
		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
		Steps(60);
		Print("screen touched");
		center.postNotification(new BoolNotification(NotificationType.OnTouchedScreenAccel, false));
		Steps(60);
		Print("screen released");

		Console.WriteLine("second enemy hit, first one killed");
		enemies[1].HitPlayer();
		// Damage equal to the pool's HitPoints, which the tests use as a kill in one call.
		enemies[0].ReceiveDamage(pool.HitPoints);
		Steps(50);
		Print("50 steps later");
		Steps(50);
		Print("100 steps later");
		Steps(100);
		Console.WriteLine("killed enemy: water splash " + enemies[0].WaterSplash + ", active " + enemies[0].gameObject.activeSelf);

		center.postNotification(new Notification(NotificationType.OnSpawnMultipleEnemies));
		Steps(20);
		center.postNotification(new Notification(NotificationType.OnPlayerDestroyed));
		Steps(150);
		Print("player destroyed, 150 steps later");
		center.postNotification(new Notification(NotificationType.OnPressedPlayAgain));
		// Passing true counts inactive enemies too, while Enemies() counts only active ones, so
		// the two numbers tell pooled enemies from running ones.
		Console.WriteLine("play again: " + GameObject.Find("GameLogic").transform.GetComponentsInChildren<EnemyBehaviour>(true).Length + " fresh enemies, " + Enemies().Length + " active");

		Console.WriteLine("game-over screen: PlayAgain, then ReturnToMenu");
		// LoadLevel removes each root of the GamePlay scene with its children, sending OnDisable
		// to the active ones and OnDestroy to all, so Find below sees only the buttons.
		Application.LoadLevel("GameOver");
		BuildGameOver();
		Steps(1);
		// Click sets UICamera.currentTouch to the button only for its OnClick;
		// Application.platform is still the desktop default here.
		UICamera.Click(GameObject.Find("PlayAgain"));
		UICamera.Click(GameObject.Find("ReturnToMenu"));

		Application.LoadLevel("HowToPlay");
		AudioSource click = BuildHowToPlay();
		Steps(1);
		// The target has no behaviours, so this click reaches the screen only through
		// UICamera.genericEventHandler, which Click calls when it is set and is not the target.
		UICamera.Click(new GameObject("Anywhere"));
		Console.WriteLine("how-to-play click: sound " + click.isPlaying + ", ShouldFadeIn " + SingletonPlayerPref.Instance.ShouldFadeIn + ", level " + Application.loadedLevelName);
	}

	/// <summary>
	/// The GamePlay scene: GameLogic, the Player, three lanes at z 90 and an enemy pool whose prefab
	/// shoots and explodes.
	/// </summary>
	public static EnemyPool BuildGamePlay()
	{
		new GameObject("GameLogic");
		new GameObject("Player").tag = "Player";

		var prefab = new GameObject("Enemy");
		// While inactive, the prefab is skipped by FixedStep, Find and Enemies(); Instantiate
		// copies activeSelf, so its clones also start inactive.
		prefab.SetActive(false);
		var body = prefab.AddComponent<Rigidbody>();
		// With deltaTime 0.02, drag 1 makes each Simulate scale the velocity by 1 - 0.02 = 0.98.
		body.drag = 1;
		body.constraints = RigidbodyConstraints.FreezeRotation;
		body.useGravity = false;
		var enemy = prefab.AddComponent<EnemyBehaviour>();
		enemy.EnemyCanShootBulletsToPlayer = true;
		enemy.EnemyExplodeWhenDead = true;
		enemy.EnemyAnimationComponent = prefab.AddComponent<Animation>();
		enemy.Fire = prefab.AddComponent<ParticleEmitter>();
		enemy.ShadowTexture = Place("Shadow", prefab.transform, Vector3.zero).gameObject;
		// The gun points sit 0.5 left and right of the enemy and 1 up; the tests expect a volley's
		// first point at enemy x - 0.5, from LeftGun.
		enemy.LeftGun = Place("LeftGun", prefab.transform, new Vector3(-0.5f, 1, 0));
		enemy.RightGun = Place("RightGun", prefab.transform, new Vector3(0.5f, 1, 0));
		// These refer to parts of the prefab, so Instantiate points each clone's fields at the
		// clone's own guns and particle systems.
		enemy.LeftFire = enemy.LeftGun.gameObject.AddComponent<ParticleSystem>();
		enemy.RightFire = enemy.RightGun.gameObject.AddComponent<ParticleSystem>();
		enemy.ExplosionPrefab = new GameObject("Explosion");
		enemy.WaterSplashPrefab = new GameObject("WaterSplash");

		var pool = new GameObject("EnemyPool").AddComponent<EnemyPool>();
		pool.EnemiesPrefab = new[] { prefab };
		pool.PositionForEnemy = new[] { Place("Lane", null, new Vector3(-2, 0, 90)), Place("Lane", null, new Vector3(0, 0, 90)), Place("Lane", null, new Vector3(2, 0, 90)) };
		return pool;
	}

	/// <summary>
	/// The game-over screen: a PlayAgain and a ReturnToMenu button, each handled by GameOver.
	/// </summary>
	public static void BuildGameOver()
	{
		new GameObject("PlayAgain").AddComponent<GameOver>();
		new GameObject("ReturnToMenu").AddComponent<GameOver>();
	}

	/// <summary>
	/// The how-to-play screen; returns its click sound.
	/// </summary>
	public static AudioSource BuildHowToPlay()
	{
		var screen = new GameObject("HowToPlay");
		return screen.AddComponent<HowToPlayEventHandler>().ClickAudio = screen.AddComponent<AudioSource>();
	}

	public static void Steps(int count)
	{
		for (int i = 0; i < count; ++i)
		{
			Time.FixedStep();
		}
	}

	public static EnemyBehaviour[] Enemies()
	{
		return GameObject.Find("GameLogic").transform.GetComponentsInChildren<EnemyBehaviour>();
	}

	/// <summary>
	/// The parent is set before the position, so the position is taken as a world position: the
	/// position setter stores the world position minus the parent's.
	/// </summary>
	static Transform Place(string name, Transform parent, Vector3 position)
	{
		var placed = new GameObject(name).transform;
		placed.parent = parent;
		placed.position = position;
		return placed;
	}

	static void Print(string what)
	{
		Console.WriteLine(what);
		foreach (EnemyBehaviour enemy in Enemies())
		{
			Console.WriteLine("  enemy at " + enemy.transform.position + ", speed " + Mathf.Abs(enemy.GetComponent<Rigidbody>().velocity.z).ToString("F1") + " toward " + enemy.FinalSpeed.ToString("F1") + ", " + enemy.EnemyAnimationComponent.crossFadedClip);
		}
	}
}
