/*
 * Account data for the server. Create posts the uid and password together with the device UUID and
 * hands back the User parsed from the reply, including accessToken. Replies are parsed with
 * JsonUtility, and a Constants.NULL body is not checked for.
 */
using System;
using UnityEngine;

[Serializable]
public class User {
	public string uid;
	public string password;
	public string accessToken;
	private string URL = Constants.HOST + "/api/user";

	public User(string uid, string password) {
		this.uid = uid;
		this.password = password;
	}

	public void Login() {}

	/// <summary>
	/// The success log checks for a null parse result before it reads uid.
	/// </summary>
	public void Create(MonoBehaviour context, Action<HttpError, User> callback) {
		string data = JsonUtility.ToJson(new JsonUser(uid, password));
		Debug.Log("Create User: " + uid);
		context.StartCoroutine(HttpManager.instance.Post(URL, data, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.Log("Create User Error : " + jsonError);
				HttpError error = JsonUtility.FromJson<HttpError>(jsonError);
				callback(error, null);
			}
			else {
				User user = JsonUtility.FromJson<User>(jsonData);
				Debug.Log("Create User Success : " + (user != null ? user.uid : null));
				callback(null, user);
			}
		}));
	}
}

/// <summary>
/// Request body only: deviceId is taken from Constants.UUID when the object is built, and
/// accessToken is never sent.
/// </summary>
[Serializable]
internal class JsonUser {
	public string uid;
	public string password;
	public string deviceId = Constants.UUID;

	public JsonUser(string uid, string password) {
		this.uid = uid;
		this.password = password;
	}
}
