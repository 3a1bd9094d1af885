/*
 * Serializable wrapper pairing a JSON payload with this device's id.
 */
using System;

[Serializable]
class JsonUserData {
    public string jsonData;
    public string deviceId = Constants.UUID;

    public JsonUserData(string jsonData) {
        this.jsonData = jsonData;
    }
}
