/*
 * Wraps Firebase Realtime Database access in one shared instance that reports results through
 * callbacks carrying a FirebaseQueryStatus. Init checks the Firebase dependencies, sets the
 * database URL from GameConfig and stores the root reference. ReadOnce, Save and OnValueChanged
 * all resolve their path against that reference, so Init must have reported Completed before any
 * of them is called. Reads and listeners hand back raw JSON strings, and writes take raw JSON.
 */
using UnityEngine;
using System;
using MyUtils;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Database;

/// <summary>
/// Result codes passed to callbacks; the code here only ever reports Faulted or Completed.
/// </summary>
public enum FirebaseQueryStatus {
    Wait,
    Faulted,
    Completed,
    TimeOut
}

public class FirebaseManager {
    public static string ROOT_PATH = "/WONDER_LAND";
    public static string DEVICES_PATH = ROOT_PATH + "/devices";
    private DatabaseReference rootReference;
    /// <summary>
    /// Created eagerly through the private constructor, so code outside this class can only use
    /// this one instance.
    /// </summary>
    public static FirebaseManager instance = new FirebaseManager();
    /// <summary>
    /// One callback shared by every OnValueChanged subscription; each new call replaces the
    /// previous one.
    /// </summary>
    private System.Action<FirebaseQueryStatus, string> onValueChangedCallback;

    private FirebaseManager() {}

    public void Init(Action<FirebaseQueryStatus> callback) {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            DependencyStatus dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available) {
                // Set before the default database is read on the next line, so the stored root
                // reference uses the URL held in GameConfig.
                FirebaseApp.DefaultInstance.SetEditorDatabaseUrl(GameConfig.instance.firebaseDatabaseUrl);
                this.rootReference = FirebaseDatabase.DefaultInstance.RootReference;
                Debug.Log("FirebaseApp.DefaultInstance init success");
                callback(FirebaseQueryStatus.Completed);

            } else {
                Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                callback(FirebaseQueryStatus.Faulted);
            }
        });
    }

    public void ReadOnce(string path , Action<FirebaseQueryStatus, string> callback) {
        rootReference.Child(path).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("ReadOnce IsFaulted: " + task.Exception.Message);
                callback(FirebaseQueryStatus.Faulted, null);
            } else if (task.IsCompleted) {
                Debug.Log("ReadOnce IsCompleted");
                    DataSnapshot snapshot = task.Result;
                    Debug.Log("ReadOnce IsCompleted snapshot: " + snapshot);
                    // A missing snapshot is still reported as Completed, with a null JSON string,
                    // so callers need to check the string as well as the status.
                    if (snapshot != null) {
                        string json = snapshot.GetRawJsonValue();
                        Debug.Log("ReadOnce IsCompleted json: " + json);
                        callback(FirebaseQueryStatus.Completed, json);
                    } else {
                        callback(FirebaseQueryStatus.Completed, null);
                    }
            }
        });
    }

    public void Save(string path, string jsonData, Action<FirebaseQueryStatus> callback) {
        // Overwrites whatever is stored at the path with the given JSON; the callback receives
        // only Completed or Faulted.
        rootReference.Child(path).SetRawJsonValueAsync(jsonData).ContinueWith(task => {
            if (task.IsFaulted) {
                callback(FirebaseQueryStatus.Faulted);
            } else if (task.IsCompleted) {
                callback(FirebaseQueryStatus.Completed);
            }
        });
    }

    /// <summary>
    /// Each call adds another ValueChanged subscription without removing earlier ones, and all of
    /// them report through the single stored callback.
    /// </summary>
    public void OnValueChanged(string path, Action<FirebaseQueryStatus, string> callback) {
        onValueChangedCallback = callback;
        rootReference.Child(path).ValueChanged += HandleValueChanged;
    }

    public void HandleValueChanged(object sender, ValueChangedEventArgs args) {
        if (args.DatabaseError != null) {
            Debug.LogError(args.DatabaseError.Message);
            onValueChangedCallback(FirebaseQueryStatus.Faulted, null);
            return;
        }
        if (onValueChangedCallback != null) {
            onValueChangedCallback(FirebaseQueryStatus.Completed, args.Snapshot.GetRawJsonValue());
        }
    }
}
