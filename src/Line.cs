/*
 * Serializable data for one line of a story: ids linking it to its episode and story, its text,
 * names of background, character, still image, effects, BGM and voice, two flags, and a list of
 * Choice options.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Line {
	public string _id;
	public int identification;
	public int episodeId;
	public int storyId;
	public string content;
	public string backgroundImage;
	public string characterImage;
	public string stillImage;
	public string characterTalking;
	public string effect;
	public string screenEffect;
	public string BGM;
	public string voice;
	public bool isChoice;
	public bool isMainCharacter;
	public List<Choice> choices;
}
