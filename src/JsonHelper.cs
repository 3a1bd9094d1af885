using Newtonsoft.Json;

public class JsonHelper {
	// Unlike JsonUtility, Newtonsoft.Json reads lists, dictionaries and classes with a private constructor.
	public static T ToObject<T>(string json) {
		return JsonConvert.DeserializeObject<T>(json);
	}
}
