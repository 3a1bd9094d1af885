/*
 * Plays a clip once through the audio source on the same object.
 */
using UnityEngine;

public class ScreenB1Script : MonoBehaviour
{
    public void PlaySoundEffect(AudioClip clip)
    {
        GetComponent<AudioSource>().PlayOneShot(clip);
    }
}
