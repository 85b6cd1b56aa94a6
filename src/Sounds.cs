/*
 * Singleton that owns a sound-effect AudioSource, a looping music AudioSource and an
 * AudioListener, adding any that are missing in Start. Clips are loaded by enum name through
 * AddressableManager and played in its callback, so playback starts only once loading finishes.
 * Per-clip volume overrides come from a Resources asset named Sounds. A click sound plays whenever
 * a key or mouse button goes down while a UI-layer Button is the EventSystem's selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Sounds : Singleton<Sounds>
{
    private AudioSource audioSource;

    private AudioSource musicSource;

    private AudioListener audioListener;

    private Dictionary<string, float> volumes;

    private EventSystem _eventSystem;

    private readonly UnityEvent _unityEvent = new();

    private void Start()
    {
        if (!audioSource) audioSource = gameObject.AddComponent<AudioSource>();
        if (!musicSource)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
        }

        if (!audioListener) audioListener = gameObject.AddComponent<AudioListener>();
        if (volumes == null) LoadVolumes();
        // Mute flags from saved settings are applied only after both sources exist, because the
        // mute setters use them directly.
        _unityEvent.AddListener(PlayButtonClickSound);
        Instance.MuteSound(SettingsData.Type.SFX.GetPrefs());
        Instance.MuteMusic(SettingsData.Type.Music.GetPrefs());
    }

    public System.Collections.IEnumerator PlayMainMenuMusic()
    {
        // Coroutine: it waits for the addressable sounds, starts the menu music at half volume,
        // then caches the scene's EventSystem.
        yield return new WaitUntil(() => Singleton<AddressableManager>.Instance.soundsReady);
        PlayMusic(AudioClips.MusicMainMenu, .5f);
        ResetEventSystem();
    }

    public void LoadVolumes()
    {
        volumes = new Dictionary<string, float>();
        var data = Resources.Load<NamedAudioData>("Sounds");
        if (data != null)
        {
            // Each public field of the asset is stored under its name, so a field such as
            // ButtonVolume becomes the override that PlaySound looks up.
            foreach (var field in data.GetType().GetFields())
            {
                if (field.FieldType == typeof(float) && !volumes.ContainsKey(field.Name))
                    volumes.Add(field.Name, (float)field.GetValue(data));
                else volumes[field.Name] = (float)field.GetValue(data);
            }
        }
        else
        {
            Debug.LogError("NamedAudioData is not in Resources folder, Please make one named \"Sounds\"");
        }
    }

    public void PlaySound(AudioClips name, float volume = 1f)
    {
        var audioName = name.ToString();
        var volumeVar = $"{audioName}Volume";
        // An override replaces the passed volume entirely, including volumes that callers
        // computed.
        if (volumes.ContainsKey(volumeVar)) volume = volumes[volumeVar];
        Singleton<AddressableManager>.Instance.LoadSound(audioName,
                                                         audioClip => { audioSource.PlayOneShot(audioClip, volume); });
    }

    public void MuteSound(bool mute) { audioSource.mute = mute; }

    public void PlayMusic(AudioClips name, float volume = 1f)
    {
        var audioName = name.ToString();
        Singleton<AddressableManager>.Instance.LoadSound(audioName, audioClip => {
            musicSource.clip = audioClip;
            musicSource.volume = volume;
            musicSource.Play();
        });
    }

    public void StopMusic()
    {
        if (musicSource != null)
            musicSource.Stop();
    }

    public void StopSound()
    {
        if (audioSource != null)
            audioSource.Stop();
    }

    public void MuteMusic(bool mute) { musicSource.mute = mute; }

    public void ResetEventSystem()
    {
        // Call again after a scene change: a destroyed EventSystem tests false, and clicks then
        // play no sound until it is reset.
        _eventSystem = FindObjectOfType<EventSystem>();
    }

    private void PlayButtonClickSound()
    {
        PlaySound(AudioClips.Button);
    }

    private void Update()
    {
        if (DidClickOnButton())
            _unityEvent.Invoke();
    }

    private bool DidClickOnButton()
    {
        return Input.anyKeyDown && _unityEvent != null && _eventSystem &&
            _eventSystem.currentSelectedGameObject && _eventSystem.currentSelectedGameObject.layer == LayerMask.NameToLayer("UI")
            && _eventSystem.currentSelectedGameObject && _eventSystem.currentSelectedGameObject.GetComponent<Button>();
    }
}
