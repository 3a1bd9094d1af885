/*
 * Describes a side story: price, active flag, images, main and prologue lines, the image and sound
 * files each part uses, and per-file metadata. It loads side stories from the server through the
 * static instance: List returns all of them, Get returns one by its id string, and
 * GetCGImagesByLine returns the CG image names for a line. Each call runs as a coroutine on the
 * caller's MonoBehaviour and reports (error, null), (null, null) when the body equals
 * Constants.NULL, or (null, parsed result).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SideStory {
	public string _id;
	public string imageUrl;
	public string bannerUrl;
	public string cgImageUrl;
	public string name;
	public int price;
	public bool isActive;
	/// <summary>
	/// The main lines and the prologue lines are kept apart, and each has its own image and sound
	/// resource lists below.
	/// </summary>
	public List<Line> lines;
	public List<Line> prologueLines;
	public List<string> imageResources;
	public List<string> soundResources;
	public List<string> prologueImageResources;
	public List<string> prologueSoundResources;
	/// <summary>
	/// Keyed by a string, with each entry holding a lastModified value.
	/// </summary>
	public Dictionary<string, FileMetaData> filesMetaData;
	private string URL_GET_LIST = Constants.HOST + "/api/side_stories";
	/// <summary>
	/// Ends with a slash so Get can append the id; for example, id "abc" requests
	/// ".../api/side_story/abc".
	/// </summary>
	private string URL_GET = Constants.HOST + "/api/side_story/";
	public static SideStory instance = new SideStory();

	public void List(MonoBehaviour context, Action<HttpError, List<SideStory>> callback) {
		context.StartCoroutine(HttpManager.instance.Get(URL_GET_LIST, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("SideStory Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("SideStory List Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					List<SideStory> sideStories = JsonHelper.ToObject<List<SideStory>>(jsonData);
					callback(null, sideStories);
				}
			}
		}));
	}

	public void Get(MonoBehaviour context, string sideStoryId, Action<HttpError, SideStory> callback) {
		context.StartCoroutine(HttpManager.instance.Get(URL_GET + sideStoryId, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("SideStory Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("SideStory Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					SideStory sideStory = JsonHelper.ToObject<SideStory>(jsonData);
					callback(null, sideStory);
				}
			}
		}));
	}

	public void GetCGImagesByLine(MonoBehaviour context, string sideStoryId, int lineId, Action<HttpError, List<string>> callback) {
		var url = Constants.HOST + "/api/side_story_getCGImagesByLine?sideStoryId=" + sideStoryId + "&lineId=" + lineId;
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("SideStory GetCGImagesByLine Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("SideStory GetCGImagesByLine Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					List<string> cgImages = JsonHelper.ToObject<List<string>>(jsonData);
					callback(null, cgImages);
				}
			}
		}));
	}
}
