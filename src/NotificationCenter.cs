using System.Collections.Generic;

/// <summary>
/// The game's message hub: a post reaches every listener added for its type, in the order added.
/// Listeners may be added or removed during a post; a removed one is not called.
/// </summary>
public class NotificationCenter {
	
	public delegate void OnNotificationDelegate(Notification note);
	
	private static NotificationCenter instance = new NotificationCenter();
	private Dictionary<NotificationType, List<OnNotificationDelegate>> listeners = new Dictionary<NotificationType, List<OnNotificationDelegate>>();
	
	public static NotificationCenter defaultCenter
	{
		get { return instance; }
	}
	
	public void addListener(OnNotificationDelegate newListener, NotificationType type)
	{
		if(!listeners.ContainsKey(type))
		{
			listeners[type] = new List<OnNotificationDelegate>();
		}
		listeners[type].Add(newListener);
	}
	
	public void removeListener(OnNotificationDelegate listener, NotificationType type)
	{
		if(listeners.ContainsKey(type))
		{
			listeners[type].Remove(listener);
		}
	}
	
	public void postNotification(Notification note)
	{
		if(!listeners.ContainsKey(note.type))
		{
			return;
		}
		// Walks a copy, so listeners can change the list; one removed meanwhile is skipped.
		List<OnNotificationDelegate> current = listeners[note.type];
		foreach(OnNotificationDelegate listener in current.ToArray())
		{
			if(current.Contains(listener))
			{
				listener(note);
			}
		}
	}
}
