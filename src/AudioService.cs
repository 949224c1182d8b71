/*
 * Plays a randomly chosen looping theme when music is enabled in Settings. A new clip is picked
 * only once the current clip's length has passed since it started. StopTheme clears the clip, so
 * the next ChangeTheme picks again.
 */
using Firebase.Analytics;
using System.Collections.Generic;
using UnityEngine;

public class AudioService : MonoBehaviour
{
    public static AudioService instance;

    public List<AudioClip> audioClipThemes;
    public AudioSource audioSourceTheme;

    float startTime = -1;

    void Awake()
    {
        instance = this;
    }

    public void ChangeTheme()
    {
        if (Settings.instance.music)
        {
            // Jouer la melodie
            if (audioSourceTheme.clip == null || audioSourceTheme.clip.length < (Time.time-startTime))
            {
                audioSourceTheme.clip = audioClipThemes[Random.Range(0, audioClipThemes.Count)];
                audioSourceTheme.loop = true;
                audioSourceTheme.Play();
                startTime = Time.time;
            }  
        }
    }

    public void StopTheme()
    {
        audioSourceTheme.Stop();
        audioSourceTheme.clip = null;
        startTime = -1;
    }
}
