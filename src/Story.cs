/*
 * Serializable data for one story: its ids, image, lines, resource files with metadata, and flags
 * for side story, ending, prologue and special ending.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Story {
	public string _id;
	public int identification;
	public int episodeId;
	public int name;
	public string image;
	public string mainCharacter;
	public bool isVoice;
	public List<Line> lines;
	public List<string> imageResources;
	public List<string> soundResources;
	public Dictionary<string, FileMetaData> filesMetaData;
	public string sideStoryId;
	public bool isEndingStory;
	public bool isPrologueStory;
	public bool isSpecialEnding;

	/// <summary>
	/// True when image holds any text; null or "" means the story has no CG image.
	/// </summary>
	public bool IsHasCGImage() {
		return !string.IsNullOrEmpty(image);
	}
}
