/*
 * Keeps one audio object alive across scene loads, exposes its first child's AudioSource for click
 * sounds through a static method, and sets the SFX mixer volume from saved preferences.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
  public AudioMixer audioMixer;
  public AudioSource source;
  public static AudioSource sourceClick;

    void Start()
    {
      DontDestroyOnLoad(transform.gameObject);
      source = GetComponent<AudioSource>();
      sourceClick = transform.GetChild(0).GetComponent<AudioSource>();
      // A saved value of 1, or no saved value at all, gives 0 dB; any other saved value gives -80
      // dB, the mixer's lowest level.
      audioMixer.SetFloat("volumeSFX", PlayerPrefs.GetFloat("volumeSFX") == 1f || !PlayerPrefs.HasKey("volumeSFX") ? 0 : -80);
    }

    public static void PlayClick()
    {
      sourceClick.Play();
    }
}
