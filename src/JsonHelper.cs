using Newtonsoft.Json;

public class JsonHelper {
	private static JsonSerializerSettings settings = new JsonSerializerSettings {
		ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
	};

	// Unlike JsonUtility, this reads lists, dictionaries and classes with a private constructor.
	public static T ToObject<T>(string json) {
		return JsonConvert.DeserializeObject<T>(json, settings);
	}
}
