// Stand-in for Unity's UI (Unity is the host, not rebuilt here): no renderer, the console is the screen.
// Each change of a Text's text or an Image's sprite is printed once, with its object's name.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		string shown;

		public string text
		{
			get => shown;
			set
			{
				if (value == shown) return;
				shown = value;
				Console.WriteLine("[" + gameObject.name + "] " + value);
			}
		}
	}

	public class Image : Component
	{
		Sprite shown;

		public float fillAmount;

		public Sprite sprite
		{
			get => shown;
			set
			{
				if (value == shown) return;
				shown = value;
				Console.WriteLine("[" + gameObject.name + "] sprite " + value?.name);
			}
		}
	}

	public class ButtonClickedEvent
	{
		readonly List<Action> listeners = new List<Action>();

		public void AddListener(Action call) => listeners.Add(call);

		public void Invoke() => listeners.ForEach(call => call());
	}

	public class Button : Component
	{
		public Image image => GetComponent<Image>();

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
