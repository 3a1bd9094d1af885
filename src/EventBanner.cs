/*
 * Describes one event banner (title, image URL, link and side story) and loads the list of banners
 * from the server through the shared static instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventBanner {
	public string _id;
	public string title;
	public string imageUrl;
	public string link;
	public string sideStory;
	private string URL_GET_LIST = Constants.HOST + "/api/events";
	private EventBanner() { }
	/// <summary>
	/// The constructor is private, so this instance is the only way to call List; the banners it
	/// returns are separate objects built by JsonHelper.
	/// </summary>
	public static EventBanner instance = new EventBanner();

	/// <summary>
	/// Runs the GET as a coroutine on context. Besides the error and list cases, callers must
	/// handle (null, null), which comes back when the body equals Constants.NULL.
	/// </summary>
	public void List(MonoBehaviour context, Action<HttpError, List<EventBanner>> callback) {
		context.StartCoroutine(HttpManager.instance.Get(URL_GET_LIST, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("Event Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("Event List Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					List<EventBanner> eventBanners = JsonHelper.ToObject<List<EventBanner>>(jsonData);
					callback(null, eventBanners);
				}
			}
		}));
	}
}
