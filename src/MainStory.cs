/*
 * Fetches main-story data from the server: the episode list, a story or its data, the two endings,
 * the BGM and background for a line, and CG image names. Every method starts
 * HttpManager.instance.Get as a coroutine on the caller's MonoBehaviour and answers only through
 * the callback, never by return value. Each reply gives (error, null) when the request failed,
 * with the error text parsed into an HttpError. It gives (null, null) when the body equals
 * Constants.NULL, and otherwise (null, result) parsed by JsonHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MainStory {
	/// <summary>
	/// Filled only on a parsed reply object; Get builds a new MainStory, so the static instance's
	/// list is left untouched.
	/// </summary>
	public List<Episode> episodes;
	private string URL_GET = Constants.HOST + "/api/main_story/episodes";
	/// <summary>
	/// Shared access point; it holds no per-request state, so overlapping calls do not interfere
	/// with each other.
	/// </summary>
	public static MainStory instance = new MainStory();

	public void Get(MonoBehaviour context, Action<HttpError, MainStory> callback){
		context.StartCoroutine(HttpManager.instance.Get(URL_GET, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("MainStory Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("MainStory List Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					MainStory mainStory = JsonHelper.ToObject<MainStory>(jsonData);
					callback(null, mainStory);
				}
			}
		}));
	}

	/// <summary>
	/// Uses the same path as GetStory plus "/data". For example, episode 2 and story 5 request
	/// ".../episode/2/story/5/data".
	/// </summary>
	public void GetStoryData(MonoBehaviour context, int episodeId, int storyId, Action<HttpError, Story> callback){
		var url = Constants.HOST + "/api/main_story/episode/" + episodeId + "/story/" + storyId + "/data";
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("MainStory Get Line Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("MainStory Get Line Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					Story story = JsonHelper.ToObject<Story>(jsonData);
					callback(null, story);
				}
			}
		}));
	}

	/// <summary>
	/// Has the same reply handling as GetStoryData, without "/data" in the path; both parse the
	/// body into a Story.
	/// </summary>
	public void GetStory(MonoBehaviour context, int episodeId, int storyId, Action<HttpError, Story> callback){
		var url = Constants.HOST + "/api/main_story/episode/" + episodeId + "/story/" + storyId;
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("MainStory GetStory Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("MainStory GetStory Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					Story story = JsonHelper.ToObject<Story>(jsonData);
					callback(null, story);
				}
			}
		}));
	}

	/// <summary>
	/// Both ending loaders differ only in their URL and share GetEndingStoryData for the request
	/// and the parsing.
	/// </summary>
	public void GetNormalEndingStoryData(MonoBehaviour context, Action<HttpError, Story> callback) {
		var url = Constants.HOST + "/api/main_story/normal_ending";
		GetEndingStoryData(context, url, callback);
	}

	public void GetSpecialEndingStoryData(MonoBehaviour context, Action<HttpError, Story> callback) {
		var url = Constants.HOST + "/api/main_story/special_ending";
		GetEndingStoryData(context, url, callback);
	}

	/// <summary>
	/// Sends the current line id as a query value, for example 40 gives "?lineId=40", and returns
	/// the BGM and background image from the reply.
	/// </summary>
	public void GetLastBackground(MonoBehaviour context, int currentLineId, Action<HttpError, LastData> callback) {
		var url = Constants.HOST + "/api/main_story/lastestBackgroundImage?lineId=" + currentLineId;
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("GetLastestBackgroundImage Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("GetLastestBackgroundImage Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					LastData lastData = JsonHelper.ToObject<LastData>(jsonData);
					callback(null, lastData);
				}
			}
		}));
	}

	/// <summary>
	/// Returns the CG image names for one story as a list of strings. For example, episode 2 and
	/// story 5 give "?episodeId=2&amp;storyId=5".
	/// </summary>
	public void GetCGImages(MonoBehaviour context, int episodeId, int storyId, Action<HttpError, List<string>> callback) {
		var url = Constants.HOST + "/api/main_story/CGImages?episodeId=" + episodeId + "&storyId=" + storyId;
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("GetCGImages Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("GetCGImages Get Success: " + jsonData);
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

	/// <summary>
	/// Sends all three ids as plain query values. For example, 12, 0 and 0 give
	/// "?lineId=12&amp;lastReadedNormalEndingLineId=0&amp;lastReadedSpecialEndingLineId=0".
	/// </summary>
	public void GetCGImagesByLine(MonoBehaviour context, int lineId, int lastReadedNormalEndingLineId, int lastReadedSpecialEndingLineId, Action<HttpError, List<string>> callback) {
		var url = Constants.HOST + "/api/main_story/getCGImagesByLine?lineId=" + lineId + "&lastReadedNormalEndingLineId=" + lastReadedNormalEndingLineId + "&lastReadedSpecialEndingLineId=" + lastReadedSpecialEndingLineId;
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("GetCGImagesByLine Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("GetCGImagesByLine Get Success: " + jsonData);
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

	/// <summary>
	/// Private helper for both endings; its log text names this helper, not which ending was asked
	/// for.
	/// </summary>
	private void GetEndingStoryData(MonoBehaviour context, string url, Action<HttpError, Story> callback){
		context.StartCoroutine(HttpManager.instance.Get(url, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("GetEndingStoryData Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("GetEndingStoryData Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					Story story = JsonHelper.ToObject<Story>(jsonData);
					callback(null, story);
				}
			}
		}));
	}
}
