/*
 * Holds game settings returned by a server and acts on them: the public fields serve both as local
 * defaults and as the shape the server JSON is parsed into. CompareVersion and CheckIsMaintain
 * each fetch a fresh copy through GetGameConfig. GetGameConfig runs an HTTP GET as a coroutine on
 * the given MonoBehaviour and parses either an HttpError or a new GameConfig. The fetched copy is
 * compared with this instance's own values, and when needed GameControllerScript is told to switch
 * screens. Failed requests change nothing.
 */
using UnityEngine;
using System;
using MyUtils;

// Lưu thông tin game từ server trả về
public class GameConfig {
    /// <summary>
    /// Shared instance that keeps the local values; FirebaseManager.Init reads firebaseDatabaseUrl
    /// from it.
    /// </summary>
    public static GameConfig instance = new GameConfig();

    /// <summary>
    /// Private, so JsonUtility does not read or write it when parsing the server response.
    /// </summary>
    private string URL = Constants.HOST + "/api/game_config";

    /// <summary>
    /// The public fields below are filled by JsonUtility.FromJson from keys of the same name in the
    /// server JSON.
    /// </summary>
    public bool maintain;
    /// <summary>
    /// Both local versions start as the build's Application.version, so the check compares the
    /// running build against the server's value.
    /// </summary>
    public string androidCurrentVersion= Application.version;// "0.1.0"
    public string iosCurrentVersion = Application.version;// "0.1.0"

    public string packageId = "com.example.game";
    public string bundleId = "com.example.game";
    public string firebaseDatabaseUrl = "https://sample-project.example/";

    /// <summary>
    /// Starts the request and returns at once; the comparison happens later in the callback, and
    /// nothing happens if the request fails.
    /// </summary>
    public void CompareVersion(MonoBehaviour context) {
        Debug.Log("androidCurrentVersion: " + androidCurrentVersion);
        Debug.Log("iosCurrentVersion: " + iosCurrentVersion);

        GetGameConfig(
            context,
            (HttpError httpError, GameConfig gameConfig) => {

                if (httpError == null) {

                    // Chạy trên máy ios
                    if (Application.platform == RuntimePlatform.IPhonePlayer) {
                        // Utils.ToFloat turns the version strings into numbers. If it gives 1.0
                        // here and 1.2 from the server, then 1.0 < 1.2 and GoToScreenA1a is
                        // called. An equal or higher local value does nothing.
                        float iosCurrentVersionFloatAtLocal = Utils.ToFloat(iosCurrentVersion);
                        float iosCurrentVersionFloatAtServer = Utils.ToFloat(gameConfig.iosCurrentVersion);

                        // debug
                        Debug.Log("iosCurrentVersionFloatAtLocal: " + iosCurrentVersionFloatAtLocal);
                        Debug.Log("iosCurrentVersionFloatAtServer: " + iosCurrentVersionFloatAtServer);

                        if (iosCurrentVersionFloatAtLocal < iosCurrentVersionFloatAtServer) {
                            GameControllerScript.instance.GoToScreenA1a();
                        }
                    }

                    // Chạy trên máy android
                    else if (Application.platform == RuntimePlatform.Android) {

                        float androidCurrentVersionFloatAtLocal = Utils.ToFloat(androidCurrentVersion);
                        float androidCurrentVersionFloatAtServer = Utils.ToFloat(gameConfig.androidCurrentVersion);

                        // debug
                        Debug.Log("androidCurrentVersionFloatAtLocal: " + androidCurrentVersionFloatAtLocal);
                        Debug.Log("androidCurrentVersionFloatAtServer: " + androidCurrentVersionFloatAtServer);

                        if (androidCurrentVersionFloatAtLocal < androidCurrentVersionFloatAtServer) {
                            GameControllerScript.instance.GoToScreenA1a();
                        }
                    }

                    // debug
                    else {
                        // On any other platform, such as the editor, both platform versions are
                        // checked, and either one being lower than the server's triggers the same
                        // screen change.
                        float iosCurrentVersionFloatAtLocal = Utils.ToFloat(iosCurrentVersion);
                        float iosCurrentVersionFloatAtServer = Utils.ToFloat(gameConfig.iosCurrentVersion);

                        float androidCurrentVersionFloatAtLocal = Utils.ToFloat(androidCurrentVersion);
                        float androidCurrentVersionFloatAtServer = Utils.ToFloat(gameConfig.androidCurrentVersion);

                        // debug
                        Debug.Log("iosCurrentVersionFloatAtLocal: " + iosCurrentVersionFloatAtLocal);
                        Debug.Log("iosCurrentVersionFloatAtServer: " + iosCurrentVersionFloatAtServer);
                        Debug.Log("androidCurrentVersionFloatAtLocal: " + androidCurrentVersionFloatAtLocal);
                        Debug.Log("androidCurrentVersionFloatAtServer: " + androidCurrentVersionFloatAtServer);

                        if (iosCurrentVersionFloatAtLocal < iosCurrentVersionFloatAtServer || androidCurrentVersionFloatAtLocal < androidCurrentVersionFloatAtServer) {
                            GameControllerScript.instance.GoToScreenA1a();
                        }
                    }
                }
            });

    }

    public void CheckIsMaintain(MonoBehaviour context) {
        GetGameConfig(
            context,
            (HttpError httpError, GameConfig gameConfig) => {

                if (httpError == null) {
                    // Only the server's maintain value is checked; a failed request leaves the
                    // current screen as it is.
                    if (gameConfig.maintain) GameControllerScript.instance.GoToScreenG();
                }
            });
    }

    // lay tu server
    private void GetGameConfig(MonoBehaviour context, Action<HttpError, GameConfig> callback) {
        // The coroutine runs on context, so it stops if that MonoBehaviour's GameObject is
        // disabled or destroyed before the response arrives.
        context.StartCoroutine(
            HttpManager.instance.Get(URL, (jsonError, jsonData) => {

                if (jsonError != null) {
                    Debug.Log("GameConfig Get Error");
                    // On error the error body is parsed as HttpError and the config passed on is
                    // null; on success the error is null, so callers test only httpError.
                    HttpError httpError = JsonUtility.FromJson<HttpError>(jsonError);
                    callback(httpError, null);
                } else {
                    Debug.Log("GameConfig Get Success");
                    GameConfig gameConfig = JsonUtility.FromJson<GameConfig>(jsonData);
                    callback(null, gameConfig);
                }
            })
        );
    }
}
