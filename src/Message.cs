/*
 * Holds one notice for the player: image, title, text, link and flags for a checkbox and a side
 * story button. It loads either the latest notice or all notices from the server through the
 * static instance. Both loaders handle replies the same way: error text is parsed to HttpError, a
 * Constants.NULL body gives (null, null), and anything else is parsed by JsonHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Message {
	public string _id;
	public string imageUrl;
	public string title;
	public string content;
	public string linkText;
	public string webUrl;
	public bool isShowCheckbox;
	public bool isShowSideStoryButton;
	private string URL_GET_LAST_MESSAGE = Constants.HOST + "/api/message/last";
	private string URL_GET_LIST_MESSAGE = Constants.HOST + "/api/messages";
	public static Message instance = new Message();

	public Message(){}

	/// <summary>
	/// Builds a notice locally; _id is not set here, so a notice made this way carries no server
	/// id.
	/// </summary>
	public Message(string imageUrl, string title, string content, string linkText, string webUrl, bool isShowCheckbox, bool isShowSideStoryButton){
		this.imageUrl = imageUrl;
		this.title = title;
		this.content = content;
		this.linkText = linkText;
		this.webUrl = webUrl;
		this.isShowCheckbox = isShowCheckbox;
		this.isShowSideStoryButton = isShowSideStoryButton;
	}

	/// <summary>
	/// Requests the single latest notice; the result is a new Message, not the static instance.
	/// </summary>
	public void Get(MonoBehaviour context, Action<HttpError, Message> callback) {
		context.StartCoroutine(HttpManager.instance.Get(URL_GET_LAST_MESSAGE, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("Message Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("Message Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					Message message = JsonHelper.ToObject<Message>(jsonData);
					callback(null, message);
				}
			}
		}));
	}

	/// <summary>
	/// Requests all notices and parses the body as a JSON array into a list.
	/// </summary>
	public void List(MonoBehaviour context, Action<HttpError, List<Message>> callback) {
		context.StartCoroutine(HttpManager.instance.Get(URL_GET_LIST_MESSAGE, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("Message Get Error: " + jsonError);
				HttpError error = JsonHelper.ToObject<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				Debug.Log("Message List Get Success: " + jsonData);
				if(jsonData == Constants.NULL) {
					callback(null, null);
				}
				else {
					List<Message> messages = JsonHelper.ToObject<List<Message>>(jsonData);
					callback(null, messages);
				}
			}
		}));
	}
}
