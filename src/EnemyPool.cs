/*
 * Keeps a fixed set of enemy instances and reactivates inactive ones on spawn notifications
 * instead of creating new ones. Start builds the pool, records the first instance's rigidbody
 * constraints and the starting speed, and registers the listeners. Spawn handlers pick free
 * instances by a circular scan from a random index and hand them to ConfigureEnemy, which resets
 * physics and EnemyBehaviour state. Speed-up and touch notifications are tracked here so newly
 * placed enemies match the current run, and play-again rebuilds every instance and restores the
 * starting speed.
 */
using UnityEngine;

public class EnemyPool : MonoBehaviour {
	
	public GameObject[] EnemiesPrefab;
	private GameObject[] Enemies;
	public int PoolSize = 5;
	
	public Transform[] PositionForEnemy = new Transform[5];
	
	public float EnemiesActualSpeed = 10.0f;
	private bool ActualTouchScreen;
	
	public Texture2D[] EnemiesTextures = new Texture2D[4];
	public float HitPoints = 5.0f;

	private RigidbodyConstraints originalConstraints;
	private float originalSpeed;
	private int lastUsedEnemy;
	
	public int FireBullets = 6;

	void Start () {

		Enemies = new GameObject[PoolSize];
		lastUsedEnemy = Random.Range(0, Enemies.Length);
		
		var gameLogicTransform = GameObject.Find("GameLogic").transform;
		
		for(int i = 0; i < PoolSize; ++i)
		{
			// Prefabs are cycled: PoolSize 5 with 2 prefabs gives 0, 1, 0, 1, 0.
			Enemies[i] = Instantiate(EnemiesPrefab[i % EnemiesPrefab.Length], Vector3.zero, Quaternion.identity) as GameObject;
			Enemies[i].transform.parent = gameLogicTransform;
			Enemies[i].SetActive(false);
		}
		
		// The first instance's constraints serve as the reference for every instance when undoing
		// an explosion.
		var rb = Enemies[0].GetComponent<Rigidbody>();
		originalConstraints = rb.constraints;
		originalSpeed = EnemiesActualSpeed;

		NotificationCenter.defaultCenter.addListener(OnPlaceEnemy, NotificationType.OnSpawnEnemy);
		NotificationCenter.defaultCenter.addListener(OnSpeedUp, NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.addListener(OnTouchedScreenAccel, NotificationType.OnTouchedScreenAccel);
		NotificationCenter.defaultCenter.addListener(OnPlaceMultipleEnemies, NotificationType.OnSpawnMultipleEnemies);
		NotificationCenter.defaultCenter.addListener(OnPressedPlayAgain, NotificationType.OnPressedPlayAgain);
	}
	
	void OnDestroy()
	{
		NotificationCenter.defaultCenter.removeListener(OnPlaceEnemy, NotificationType.OnSpawnEnemy);
		NotificationCenter.defaultCenter.removeListener(OnSpeedUp, NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.removeListener(OnTouchedScreenAccel, NotificationType.OnTouchedScreenAccel);
		NotificationCenter.defaultCenter.removeListener(OnPlaceMultipleEnemies, NotificationType.OnSpawnMultipleEnemies);
		NotificationCenter.defaultCenter.removeListener(OnPressedPlayAgain, NotificationType.OnPressedPlayAgain);
	}
	
	void OnPlaceEnemy(Notification note)
	{
		// The scan visits each slot once starting at a random index; if every instance is active
		// nothing is placed.
		lastUsedEnemy = Random.Range(0, Enemies.Length);
		
		int usableIndex = -1;
		for(int i = 0; i < Enemies.Length; ++i)
		{
			if(!Enemies[lastUsedEnemy].activeInHierarchy)
			{
				usableIndex = lastUsedEnemy;
				break;
			}
			
			lastUsedEnemy = (lastUsedEnemy + 1) % Enemies.Length;
		}
		
		if(usableIndex >= 0)
		{
			ConfigureEnemy(usableIndex, Random.Range(0,3), Random.Range(0, PositionForEnemy.Length));
		}
	}
	
	void OnPlaceMultipleEnemies(Notification note)
	{
		lastUsedEnemy = Random.Range(0, Enemies.Length);
		
		// Collects up to two free instances; with only one free, only one enemy is placed.
		int[] usableIndices = {-1,-1};
		for(int i = 0; i < Enemies.Length; ++i)
		{
			if(!Enemies[lastUsedEnemy].activeInHierarchy)
			{
				if(usableIndices[0] < 0)
				{
					usableIndices[0] = lastUsedEnemy;
				}
				else
				{
					usableIndices[1] = lastUsedEnemy;
					break;
				}
			}
			
			lastUsedEnemy = (lastUsedEnemy + 1) % Enemies.Length;
		}
		
		int usedPositionForEnemy = Random.Range(0, PositionForEnemy.Length);
		if(usableIndices[0] >= 0)
		{
			ConfigureEnemy(usableIndices[0], Random.Range(0,3), usedPositionForEnemy);
		}
		if(usableIndices[1] >= 0)
		{
			// An offset of 1 to Length-1 keeps the second position apart from the first: with 5
			// positions and first 3, offset 4 gives 2.
			usedPositionForEnemy = (usedPositionForEnemy + Random.Range(1, PositionForEnemy.Length)) % PositionForEnemy.Length;
			ConfigureEnemy(usableIndices[1], Random.Range(0,3), usedPositionForEnemy);
		}
	}
	
	void OnSpeedUp(Notification note)
	{
		FloatNotification temp = note as FloatNotification;
		EnemiesActualSpeed += temp.varFloat;
	}
	
	void OnTouchedScreenAccel(Notification note)
	{
		BoolNotification temp = note as BoolNotification;
		ActualTouchScreen = temp.varBool;
	}
	
	void ConfigureEnemy(int enemyIndex, int enemyTexture, int enemyPosition)
	{
		var rb = Enemies[enemyIndex].GetComponent<Rigidbody>();
		// Velocities are cleared before activation so a reused body carries no motion from its
		// last life.
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;

		// An exploded enemy has gravity on and changed constraints, so this check undoes what
		// Destroyed set.
		if(originalConstraints != rb.constraints && rb.useGravity)
		{
			rb.constraints = originalConstraints;
			rb.useGravity = false;
		}

		// Activation runs OnEnable, which registers the enemy's listeners and shows its shadow.
		Enemies[enemyIndex].SetActive(true);
		Enemies[enemyIndex].transform.position = PositionForEnemy[enemyPosition].position;
		Enemies[enemyIndex].transform.rotation = PositionForEnemy[enemyPosition].rotation;
		
		var enemy = Enemies[enemyIndex].GetComponent<EnemyBehaviour>();
		
		// New enemies start at the pool's running speed, which tracks every speed-up of this run.
		enemy.Speed = EnemiesActualSpeed;
		enemy.EditableSpeed = EnemiesActualSpeed;
		enemy.TouchedScreen = ActualTouchScreen;

		if(enemy.PlayerIsDead)
			enemy.PlayerIsDead = false;

		enemy.HP = HitPoints;
		// Clears both death flags so FixedUpdate takes the living branch again.
		enemy.Dead = false;
		enemy.Fire.emit = false;
		enemy.WaterSplash = false;
		enemy.Bullets = FireBullets;

		if(enemy.EnemyAnimationComponent != null)
		{
			enemy.EnemyAnimationComponent.CrossFade(enemy.RunAnimationName, 0.1f);
			enemy.EnemyAnimationComponent[enemy.RunAnimationName].speed = enemy.RunAnimationSpeed;
		}
	}

	void OnPressedPlayAgain(Notification note)
	{
		var gameLogicTransform = GameObject.Find("GameLogic").transform;
		// Rebuilding every instance discards per-instance state such as raised hit speeds.
		EnemiesActualSpeed = originalSpeed;
		
		for(int i = 0; i < Enemies.Length; ++i)
		{
			Destroy(Enemies[i]);
			
			Enemies[i] = Instantiate(EnemiesPrefab[i % EnemiesPrefab.Length], Vector3.zero, Quaternion.identity) as GameObject;
			Enemies[i].transform.parent = gameLogicTransform;
			Enemies[i].SetActive(false);
		}
	}
}
