/*
 * Plays each of four clips as a one-shot on the single audioSource. Callers pick a sound by
 * calling its method, not by passing a clip.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip jumpClip;
    public AudioClip dieClip;
    public AudioClip selectCharClip;
    public AudioClip wrongClickClip;

    public void PlayJumpSound()
    {
        audioSource.PlayOneShot(jumpClip);
    }

    public void PlayDieSound()
    {
        audioSource.PlayOneShot(dieClip);
    }

    public void PlaySelectCharSound()
    {
        audioSource.PlayOneShot(selectCharClip);
    }

    public void PlayWrongClickSound()
    {
        audioSource.PlayOneShot(wrongClickClip);
    }
}
