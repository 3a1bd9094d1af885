using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's data on this device, read at start from its JSON file and written back on each change.
/// </summary>
[Serializable]
public class UserData {
	private static string FILE_PATH = Application.persistentDataPath + "/user_data.json";
	private static string URL = Constants.HOST + "/api/user_data";
	public static UserData instance = Load();

	public string accessToken;
	// The carousel's page, 1 to 5.
	public int screenB1BackgroundIndex = 1;

	private static UserData Load() {
		if(!File.Exists(FILE_PATH)) {
			return new UserData();
		}
		return JsonUtility.FromJson<UserData>(File.ReadAllText(FILE_PATH));
	}

	public void SaveAsJson() {
		File.WriteAllText(FILE_PATH, JsonUtility.ToJson(this));
	}

	public void SyncDataToServer() {
		string data = JsonUtility.ToJson(new JsonUserData(JsonUtility.ToJson(this)));
		GameControllerScript.instance.StartCoroutine(HttpManager.instance.Post(URL, data, (jsonError, jsonData) => {
			if(jsonError != null) {
				Debug.LogError("UserData Sync Error: " + jsonError);
			}
			else {
				Debug.Log("UserData Sync Success: " + jsonData);
			}
		}));
	}
}
