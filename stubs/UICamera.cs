// Stand-in for NGUI's UICamera: not the interface kit, only the touch and event handler that src/
// reads, plus a host entry that delivers a click.
using UnityEngine;

public static class UICamera {

	public class MouseOrTouch {
		public GameObject current;
	}

	public static MouseOrTouch currentTouch;
	public static GameObject genericEventHandler;

	// Host entry: while the touch is on the object, OnClick goes to it and to the generic handler.
	public static void Click(GameObject target)
	{
		currentTouch = new MouseOrTouch { current = target };
		target.SendMessage("OnClick");
		if (genericEventHandler != null && genericEventHandler != target)
		{
			genericEventHandler.SendMessage("OnClick");
		}
		currentTouch = null;
	}
}
