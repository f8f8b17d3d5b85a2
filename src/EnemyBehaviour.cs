/*
 * Drives one pooled enemy that moves along negative z, shoots when lined up with the player, and
 * on death either explodes or plays a death animation. FixedUpdate runs a per-step state machine:
 * normal speed tracking driven by touch and speed-up notifications, a hit-back slowdown, a
 * recovery phase, and a gradual stop once the player is destroyed. Each living path ends by
 * writing FinalSpeed into enemyDir, which is the acceleration applied on the next step. Listeners
 * are registered in OnEnable and removed in OnDisable, so only active enemies react to
 * notifications. A pool sets HP, bullets, speed and the death flags before reuse, and the object
 * deactivates itself once it passes fixed y or z limits.
 */
using UnityEngine;

public class EnemyBehaviour : MonoBehaviour {
	
	#region public const
	
	/// <summary>
	/// In the hit phases this is added once per physics step, so reaching TIME_THRESHOLD of 1 takes
	/// 50 steps whatever the step length.
	/// </summary>
	public const float SMOOTH_STOP = 0.02f;
	public const float TIME_THRESHOLD = 1f;
	public const float TIME_TO_STOP = 0.5f;
	
	#endregion
	
	#region public variables
	public bool EnemyCanShootBulletsToPlayer;
	public bool EnemyExplodeWhenDead;
	public Animation EnemyAnimationComponent;
	public GameObject ExplosionPrefab;
	public GameObject WaterSplashPrefab;
	
	public float EditableTouchSpeed;
	public float MaxSpeed;
	public float FinalSpeed;
	public GameObject ShadowTexture;
	
	public ParticleEmitter Fire;
	public Transform RightGun;
	public Transform LeftGun;
	
	public ParticleSystem LeftFire;
	public ParticleSystem RightFire;
	
	public string DeathAnimationName = "Dead";
	public string RunAnimationName = "Gallop";
	public string IdleAnimationName = "Idle";
	
	public float DeathAnimSpeed = 1.0f;
	public float RunAnimationSpeed = 1.0f;
	public float IdleAnimationSpeed = 1.0f;
	
	public float EditableSpeed = 10.0f;
	public float Speed = 10.0f;
	public float SpeedIncrement = 5.0f; //Speed in meters per second
	
	public float MaxSpeedLimiter = 25.0f;
	public float BulletDamage = 1.5f;
	#endregion
	
	#region private variables
	private RaycastHit hit;
	private Vector3 enemyDir;
	
	private float timeForStop = 0f;
	private float timeForNormalize = 0f;
	private float timeForSpeed = 0f;
	private float timeForMaxSpeed = 0f;
	
	private bool touchedScreen = false;
	private bool CanIncrementSpeed;
	
	private bool playerDestroyed;
	private bool playerHitBack;
	private bool returnToNormal;
	private float hitPoints;
	private float backHitSpeed = 5f;
	private float sideHitSpeed = 10f;
	private bool dead;
	
	private GameObject player;
	
	private bool CanShoot = true;
	private float fireCooldownTime = 0f;
	private float rateOfFire = 0.8f;
	/// <summary>
	/// Two bullets are spent per volley and firing needs more than 0, so 6 gives three volleys and
	/// 5 also gives three (5, 3, 1).
	/// </summary>
	private int bullets;
	
	private BulletNotification bulletMessage;
	
	private bool isDead = false;
	private Vector3Notification destroyMessage;
	
	public bool WaterSplash;
	#endregion
	
	#region MonoBehaviour
	/// <summary>
	/// Runs once per instance, unlike OnEnable, so the reused message objects are built here;
	/// LeftGun and RightGun must be assigned by then.
	/// </summary>
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");
		
		dead = false;
		MaxSpeed = MaxSpeedLimiter;
		
		timeForSpeed = 0;
		timeForMaxSpeed = 0;
		enemyDir = new Vector3(0, 0, -FinalSpeed);
		CanIncrementSpeed = false;
		bulletMessage = new BulletNotification(NotificationType.OnSpawnBullets, "Enemy", FinalSpeed, BulletDamage, LeftGun.position, RightGun.position);
		destroyMessage = new Vector3Notification(NotificationType.OnEnemyDestroyed, transform.position);
	}
	
	void OnEnable()
	{
		// Destroyed hides the shadow, so it is shown again on every reactivation.
		ShadowTexture.SetActive(true);
		NotificationCenter.defaultCenter.addListener(OnTouchedScreenAccel, NotificationType.OnTouchedScreenAccel);
		NotificationCenter.defaultCenter.addListener(OnSpeedUp, NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.addListener(OnPlayerDestroyed, NotificationType.OnPlayerDestroyed);
	}
	
	void OnDisable()
	{
		NotificationCenter.defaultCenter.removeListener(OnTouchedScreenAccel, NotificationType.OnTouchedScreenAccel);
		NotificationCenter.defaultCenter.removeListener(OnSpeedUp, NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.removeListener(OnPlayerDestroyed, NotificationType.OnPlayerDestroyed);
	}
	
	void LateUpdate()
	{
	}
	
	void FixedUpdate()
	{
		if(!dead)
		{
			if(!playerDestroyed)
			{
				// enemyDir still holds the previous step's -FinalSpeed, so the force trails the
				// speed computed below by one step.
				GetComponent<Rigidbody>().AddForce(enemyDir, ForceMode.Acceleration);
				
				if(!playerHitBack && !returnToNormal)
				{
					if (touchedScreen){
						// Keeps the touch ceiling above the base speed: with Speed 25 and
						// SpeedIncrement 5 the ceiling becomes 30.
						if (Speed >= MaxSpeedLimiter)
						{
							MaxSpeedLimiter = Speed + SpeedIncrement;
							
						}
						if (MaxSpeedLimiter > MaxSpeed){
							MaxSpeed = MaxSpeedLimiter;
							timeForMaxSpeed = 0;
						}
						timeForMaxSpeed = Time.deltaTime + timeForMaxSpeed;
						if (timeForMaxSpeed < TIME_THRESHOLD){
							// The lerp starts from FinalSpeed, which was last set from
							// EditableTouchSpeed, so each step closes a growing fraction of the
							// remaining gap: from 10 toward 25 at t 0.02 it gives 10.3.
							EditableTouchSpeed = Mathf.Lerp(FinalSpeed, MaxSpeedLimiter, timeForMaxSpeed);
						}else{
							MaxSpeed = EditableTouchSpeed;
						}
						
					}else{
						// Releasing the screen clears the touch ramp so the next touch starts from
						// scratch.
						timeForMaxSpeed = 0;
						EditableTouchSpeed = 0;
						
					}
					// Set by OnSpeedUp; without touch the increment is blended in over one second
					// and then committed to Speed, with touch it is applied at once.
					if (CanIncrementSpeed)
					{
						if (!touchedScreen)
						{
							timeForSpeed = Time.deltaTime + timeForSpeed;
							if (timeForSpeed < TIME_THRESHOLD)
							{
								// With Speed 10 and increment 5, after 0.5 s EditableSpeed is
								// 12.5.
								EditableSpeed = Mathf.Lerp(Speed, Speed + SpeedIncrement, timeForSpeed);
							}else{
								Speed = Speed + SpeedIncrement;
								timeForSpeed = 0;
								CanIncrementSpeed = false;
							}
						}else{
							EditableSpeed = EditableSpeed + SpeedIncrement;
							Speed = Speed + SpeedIncrement;
							CanIncrementSpeed = false;
						}
					}

					if (touchedScreen){
						FinalSpeed = EditableTouchSpeed;
					}else{
						FinalSpeed = EditableSpeed;
					}
				}
				else if (!returnToNormal)
				{
					// Counts steps rather than time; after 50 steps the recovery phase takes over,
					// and during the slowdown velocity is set directly.
					timeForStop += SMOOTH_STOP;
					
					if (timeForStop < TIME_THRESHOLD)
					{
						FinalSpeed = Mathf.Lerp(FinalSpeed, backHitSpeed, timeForStop);
						GetComponent<Rigidbody>().velocity = enemyDir;
					}
					else if (timeForStop >= TIME_THRESHOLD)
					{
						playerHitBack = false;
						returnToNormal = true;
						timeForStop = 0;
					}
				}
				else if (!playerHitBack)
				{
					// Recovery blends toward sideHitSpeed for another 50 steps before normal
					// tracking resumes.
					timeForNormalize += SMOOTH_STOP;
					
					if (timeForNormalize < TIME_THRESHOLD)
					{
						FinalSpeed = Mathf.Lerp(FinalSpeed, sideHitSpeed, timeForNormalize);
					}
					else
					{
						timeForNormalize = 0;
						returnToNormal = false;
					}
				}
			}
			else
			{
				if(!isDead && playerDestroyed && EnemyAnimationComponent != null)
				{
					EnemyAnimationComponent.CrossFade(IdleAnimationName, 0.2f, PlayMode.StopAll);
					EnemyAnimationComponent[IdleAnimationName].speed = IdleAnimationSpeed;
				}
				
				GetComponent<Rigidbody>().velocity = enemyDir;
				// Scaling by SMOOTH_STOP makes this slow: with a 0.02 s step it adds 0.0004 per
				// step, so the blend toward 0 runs for 1250 steps before TIME_TO_STOP ends it.
				timeForStop += Time.deltaTime * SMOOTH_STOP;
				if (timeForStop < TIME_TO_STOP){
					FinalSpeed = Mathf.Lerp(FinalSpeed, 0, timeForStop);
				}
			}

			enemyDir.z = -FinalSpeed;
			
			if(EnemyCanShootBulletsToPlayer)
			{
				//Shooting constantly when visible
				if(!PlayerIsDead && player != null && !dead && !playerHitBack && !returnToNormal && CanShoot && bullets > 0)
				{
					// Fires only while z is between 10 and 80 and within one unit of the player on
					// x.
					if(transform.position.z < 80 && transform.position.z > 10)
					{
						if(Mathf.Abs(transform.position.x - player.transform.position.x) < 1.0f)
						{
							CanShoot = false;
							
							bulletMessage.firstPoint = LeftGun.position;
							bulletMessage.secondPoint = RightGun.position;
							// Bullets travel at 1.5 times the enemy's speed along -z, read from
							// the rigidbody.
							bulletMessage.speed = -GetComponent<Rigidbody>().velocity.z * 1.5f;
							NotificationCenter.defaultCenter.postNotification(bulletMessage);
							
							bullets -= 2;
							
							SetFireParticles(true);
						}
					}
				}
				
				// The muzzle particles stay on until more than rateOfFire seconds of steps have
				// passed.
				if(!CanShoot)
				{
					fireCooldownTime += Time.deltaTime;
					if(fireCooldownTime > rateOfFire)
					{
						SetFireParticles(false);
						CanShoot = true;
						fireCooldownTime = 0f;
					}
				}
			}
		}
		else
		{
			GetComponent<Rigidbody>().AddForce(enemyDir, ForceMode.Acceleration);
			// WaterSplash limits the splash to one per death; ConfigureEnemy clears it.
			if(transform.position.y <= -4.0f && !WaterSplash)
			{
				Instantiate(WaterSplashPrefab, new Vector3(transform.position.x, -3.8f, transform.position.z), Quaternion.identity);
				WaterSplash = true;
			}
		}
		
		if(transform.position.y < -15 || transform.position.z < -20)
		{
			OnMyBecameInvisible();
		}
	}
	#endregion
	
	#region messages

	/// <summary>
	/// Clears motion and any hit reaction before disabling so a reused enemy does not carry them.
	/// </summary>
	void OnMyBecameInvisible()
	{
		playerHitBack = false;
		returnToNormal = false;
		timeForStop = 0f;
		timeForNormalize = 0f;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		gameObject.SetActive(false);
	}

	public void Destroyed(){
		isDead = true;

		if(EnemyExplodeWhenDead)
		{
			Fire.emit = true;
			Instantiate(ExplosionPrefab, transform.position, transform.rotation);
			
			ShadowTexture.SetActive(false);
			SetFireParticles(false);
			
			transform.Rotate(Vector3.up, 0, Space.Self);
			// Releasing constraints and enabling gravity lets the body tumble; ConfigureEnemy
			// restores both on reuse.
			GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
			GetComponent<Rigidbody>().isKinematic = false;
			GetComponent<Rigidbody>().useGravity = true;
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			// The impulse is applied off-centre on x so the body spins; its z part ranges from
			// 2*enemyDir.z to -enemyDir.z, so at FinalSpeed 10 it lies between -20 and 10.
			GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(Random.Range(-5f,10f),Random.Range(8f,15f),Random.Range(enemyDir.z*2f,-enemyDir.z)), new Vector3(Random.Range(-20,20),0,0), ForceMode.Impulse);

		}
		else
		{
			ShadowTexture.SetActive(false);
			if(EnemyAnimationComponent)
			{
				EnemyAnimationComponent.CrossFade(DeathAnimationName, 0.2f, PlayMode.StopAll);
				EnemyAnimationComponent[DeathAnimationName].speed = DeathAnimSpeed;
			}
		}
	}

	public void ReceiveDamage(float damage){
		// Damage is always subtracted, and the dead flag lets the destroy notification post only
		// once; with HP 5 and hits of 1.5 it reaches -1 on the fourth hit.
		hitPoints -= damage;

		if(!dead && hitPoints <= 0)
		{
			dead = true;

			// destroyMessage is reused, so its position is refreshed before posting.
			destroyMessage.varVector3 = transform.position;
			NotificationCenter.defaultCenter.postNotification(destroyMessage);

			Destroyed();
		}
	}

	public void ForceSide(){
		GetComponent<Rigidbody>().AddForce(new Vector3(0.8f, 0, 0), ForceMode.Impulse);
	}
	
	void OnTouchedScreenAccel(Notification note)
	{
		BoolNotification temp = note as BoolNotification;
		touchedScreen = temp.varBool;
	}
	
	void OnSpeedUp(Notification note)
	{
		FloatNotification temp = note as FloatNotification;
		// The announced amount replaces SpeedIncrement and raises both hit-speed targets; the flag
		// starts the ramp in FixedUpdate.
		SpeedIncrement = temp.varFloat;
		backHitSpeed += SpeedIncrement;
		sideHitSpeed += SpeedIncrement;
		CanIncrementSpeed = true;
	}

	void SetFireParticles(bool bEnable)
	{
		LeftFire.enableEmission = bEnable;
		// GetComponentsInChildren also returns the component on the object itself, so the emitter
		// and its nested ones all follow.
		ParticleSystem[] childParticles = LeftFire.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in childParticles)
		{
			ps.enableEmission = bEnable;
		}
		
		RightFire.enableEmission = bEnable;
		childParticles = RightFire.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in childParticles)
		{
			ps.enableEmission = bEnable;
		}
	}
	
	void OnPlayerDestroyed(Notification note)
	{
		playerDestroyed = true;
	}
	
	void OnPlayerHitFromBack(Notification note)
	{
		if (!playerDestroyed && !returnToNormal){
			playerHitBack = true;
		}
	}

	public void HitPlayer()
	{
		// Ignored during recovery, so a hit cannot restart the slowdown before recovery ends.
		if (!playerDestroyed && !returnToNormal)
		{
			playerHitBack = true;
		}
	}

	#endregion

	#region accessors

	public bool PlayerIsDead 
	{
		get { return playerDestroyed; }
    	set { playerDestroyed = value; }
	}

	public bool Dead 
	{
    	// dead gates the physics state machine and isDead gates the idle crossfade, so both are
    	// set together.
    	set { dead = value; isDead = value; }
	}

	public bool TouchedScreen 
	{
		get { return touchedScreen; }
    	set { touchedScreen = value; }
	}

	public float HP {
		set { hitPoints = value; }
	}

	public int Bullets {
		set { bullets = value; }
	}

	#endregion
}
