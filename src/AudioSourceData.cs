/*
 * Records an AudioSource's clip name and pitch with the current storage version; Apply restores
 * them, reloading the clip by name from the audio resource folder.
 */
using UnityEngine;

[System.Serializable]
public class AudioSourceData {
    public string clipName;
    public float pitch;

    public byte[] version;

    public AudioSourceData(AudioSource audioSrc) {
        version = SlimeStorage.currentVersion;
        clipName = audioSrc.clip.name;
        pitch = audioSrc.pitch;
    }

    public void Apply(AudioSource audioSrc) {
        audioSrc.clip = Resources.Load<AudioClip>(SlimeStorage.AUDIO_PATH + clipName);
        audioSrc.pitch = pitch;
    }
}
