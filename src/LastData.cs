/*
 * Holds the BGM and backgroundImage strings parsed from the reply to MainStory.GetLastBackground.
 */
using UnityEngine;

public class LastData {
	public string BGM;
	public string backgroundImage;
}
