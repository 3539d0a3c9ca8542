/*
 * Opens the game's text input with the given text prefilled and passes the entered text to accept;
 * nothing happens when no TextInput instance exists.
 */
using System;
namespace DungeonGuide
{
	sealed class NoteDialog
	{
		sealed class Receiver : TextReceiver
		{
			readonly string _text; readonly Action<string> _accept;
			public Receiver(string text, Action<string> accept) { _text = text; _accept = accept; }
			public string GetText() { return _text; }
			public void SetText(string value) { _accept(value); }
		}
		public void Request(string text, string prompt, Action<string> accept) { if (TextInput.instance) TextInput.instance.RequestText(new Receiver(text, accept), prompt, 80); }
	}
}
