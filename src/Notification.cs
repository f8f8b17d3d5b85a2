/*
 * Defines the notification types and the payloads posted through NotificationCenter. A post's
 * NotificationType picks which listeners get it. BoolNotification, FloatNotification and
 * Vector3Notification each add one value, and BulletNotification carries a whole volley. Listeners
 * cast a note to the class they expect, as Program's do, so the class posted must match its type,
 * or the cast throws InvalidCastException.
 */
using UnityEngine;

public enum NotificationType {
	OnSpawnBullets,
	OnEnemyDestroyed,
	OnTouchedScreenAccel,
	OnSpeedUp,
	OnPlayerDestroyed,
	OnSpawnEnemy,
	OnSpawnMultipleEnemies,
	OnPressedPlayAgain,
	OnPressedReturnToMenu,
	OnVideoShown
}

public class Notification {
	
	public NotificationType type;
	
	public Notification(NotificationType type)
	{
		this.type = type;
	}
}

public class BoolNotification : Notification {
	
	public bool varBool;
	
	public BoolNotification(NotificationType type, bool varBool) : base(type)
	{
		this.varBool = varBool;
	}
}

public class FloatNotification : Notification {
	
	public float varFloat;
	
	public FloatNotification(NotificationType type, float varFloat) : base(type)
	{
		this.varFloat = varFloat;
	}
}

public class Vector3Notification : Notification {
	
	public Vector3 varVector3;
	
	public Vector3Notification(NotificationType type, Vector3 varVector3) : base(type)
	{
		this.varVector3 = varVector3;
	}
}

/// <summary>
/// A volley: who shoots, and two bullets with their speed and damage, one from each point.
/// </summary>
public class BulletNotification : Notification {
	
	public string shooter;
	public float speed;
	public float damage;
	public Vector3 firstPoint;
	public Vector3 secondPoint;
	
	public BulletNotification(NotificationType type, string shooter, float speed, float damage, Vector3 firstPoint, Vector3 secondPoint) : base(type)
	{
		this.shooter = shooter;
		this.speed = speed;
		this.damage = damage;
		this.firstPoint = firstPoint;
		this.secondPoint = secondPoint;
	}
}
