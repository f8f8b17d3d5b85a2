/// <summary>
/// Settings shared across scenes: one instance for the whole game.
/// </summary>
public class SingletonPlayerPref {
	
	private static SingletonPlayerPref instance = new SingletonPlayerPref();
	
	public bool ShouldFadeIn = true;
	
	public static SingletonPlayerPref Instance
	{
		get { return instance; }
	}
}
