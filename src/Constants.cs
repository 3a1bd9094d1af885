using UnityEngine;

public class Constants {
	// The game's server: the stand-in in stubs/GameServer listens here, on this machine.
	public static string HOST = "http://localhost:18080";
	// The body the server sends where it has no data.
	public static string NULL = "null";
	public static string UUID = SystemInfo.deviceUniqueIdentifier;
	public static string ACCESS_TOKEN_KEY = "x-access-token";
	// The carousel's chara_0X.png are served from here.
	public static string IMAGE_RESOURCE_PATH = HOST + "/images/";
	// The canvas's reference resolution, and its match: 0 follows the width, 1 the height.
	public static Vector2 REFERENCE_SCREEN = new Vector2(1080, 1920);
	public static float SCALER = 1;
}
