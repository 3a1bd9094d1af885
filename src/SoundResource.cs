/*
 * Loads the button sound from Resources; the result is null unless the asset is an AudioClip.
 */
using UnityEngine;

public class SoundResource {
	public static AudioClip GetSeButtun02() {
		return Resources.Load("Sounds/se_buttun_02") as AudioClip;
	}
}
