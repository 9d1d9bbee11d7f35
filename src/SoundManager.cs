/*
 * A lazily built singleton that owns audio sources for the object named "Master": one looping
 * background music channel, a pool of 2D effect sources and a pool of 3D effect sources on their
 * own GameObjects. It also keeps lists of moving and external sources only so that mute changes
 * reach them. Effect playback takes the first pooled source not playing, growing the pool when all
 * are busy, then loads the clip from Resources under "Sound/" and plays it. Music changes run as a
 * coroutine on Master that fades out, swaps the clip and sets FadingIn. The volume then only rises
 * while something calls Update each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class SoundManager
{
    public enum FadingState
    {
        FadingIn,
        FadingOut,
        FadedIn,
        FadedOut,
        Initial
    }

    public static float MAX_MUSIC_VOLUME = 0.5f;
    public static float SFX_VOLUME = 0.6f;

    /// <summary>
    /// Wraps a music AudioSource added to the given root object, starting silent and looping. The
    /// volume field is separate from the source's own volume, and only StopBackgroundMusic writes
    /// it.
    /// </summary>
    private class MusicChannel
    {
        public AudioSource audioSource;
        public AudioClip sound;
        public float volume;

        public MusicChannel(GameObject rootGameObject)
        {
            this.audioSource = (AudioSource) rootGameObject.AddComponent(typeof(AudioSource));
            this.audioSource.loop = true;
            this.audioSource.volume = 0;
            this.audioSource.playOnAwake = false;
            this.audioSource.mute = false;
        }
    }

    /// <summary>
    /// These are the pool sizes created up front. Both pools grow by one source whenever every
    /// existing source is busy, with no upper limit.
    /// </summary>
    private const int INITIAL_AUDIO_SOURCES = 6;
    private const int INITIAL_3D_AUDIO_SOURCES = 2;
    private const float DEFAULT_FADE_SPEED = 5f;
    private static SoundManager soundManager;

    public int activeAudioIndex = -1;
    public bool backgroundMusicPaused = false;
    /// <summary>
    /// Copied onto every newly created pooled or external source, so sources made after a mute
    /// start out muted too.
    /// </summary>
    private bool soundEffectsMuted = false;

    private FadingState backgroundMusicFadingState = FadingState.Initial;
    private MusicChannel backgroundMusicChannel;
    private List<AudioSource> twoDAudioSources = new List<AudioSource>(INITIAL_AUDIO_SOURCES);
    private List<AudioSource> threeDAudioSources = new List<AudioSource>(INITIAL_3D_AUDIO_SOURCES);
    private List<AudioSource> movingAudioSources = new List<AudioSource>(8);
    private List<AudioSource> externalAudioSources = new List<AudioSource>(5);

    private Master game;
    private float fadeSpeed;

	/// <summary>
	/// The first call builds the instance from the GameObject named "Master". That object must
	/// exist at that moment, because the constructor dereferences it to fetch the Master component
	/// and add audio sources.
	/// </summary>
	public static SoundManager Instance()
    {
        if (soundManager == null)
        {
            soundManager = new SoundManager(GameObject.Find("Master"));
        }

        return soundManager;
    }

    private SoundManager(GameObject game)
    {
        this.game = game.GetComponent<Master>();
        
        backgroundMusicChannel = new MusicChannel(game);

        for (int i = 0; i < INITIAL_AUDIO_SOURCES; i++)
        {
            this.New2DAudioSource();
        }

        for (int i = 0; i < INITIAL_3D_AUDIO_SOURCES; i++)
        {
            this.New3DAudioSource();
        }

        // Only the music setting is read here. The effect-sound setting is checked again on every
        // play in PlaySoundClip.
        if (!Profile.MusicOn)
        {
            backgroundMusicChannel.audioSource.mute = true;
        }
    }

    private void InitNewAudioSource(AudioSource audioSource)
    {
        audioSource.mute = soundEffectsMuted;
        // This volume is temporary; PlaySoundClip replaces it with SFX_VOLUME when the source is
        // actually used.
        audioSource.volume = 1f;
    }

    private AudioSource New2DAudioSource()
    {
        // All 2D sources are components on the Master object itself, so they all share its
        // position.
        AudioSource newSource = (AudioSource) game.gameObject.AddComponent(typeof(AudioSource));
        this.InitNewAudioSource(newSource);

        twoDAudioSources.Add(newSource);

        return newSource;
    }

    private AudioSource New3DAudioSource()
    {
        // Each 3D source gets its own GameObject so it can be moved to the position of the sound
        // independently of the others.
        GameObject audioOwner = new GameObject("AudioSource");
        AudioSource newSource = (AudioSource)audioOwner.AddComponent(typeof(AudioSource));
        this.InitNewAudioSource(newSource);
        newSource.minDistance = 100f; //Som default ligger det på 1, vilket gör att man måste stå 1 Unity-tile från källan för att det ska vara kristallklart

        threeDAudioSources.Add(newSource);

        return newSource;
    }

    /// <summary>
    /// Advances one frame of a music fade. For example, with fadeSpeed 5 at 60 fps each step is
    /// about 0.083, so a fade-in from 0 reaches 0.5 in about six frames.
    /// </summary>
    public void Update()
    {
        if (backgroundMusicFadingState == FadingState.FadingIn)
        {
            float increasingValue = Time.deltaTime * fadeSpeed;

            // The volume is clamped to the limit instead of overshooting it, which is what lets
            // the exact equality test below detect the end of the fade.
            if (backgroundMusicChannel.audioSource.volume + increasingValue < MAX_MUSIC_VOLUME)
            {
                backgroundMusicChannel.audioSource.volume += increasingValue;
            }
            else
            {
                backgroundMusicChannel.audioSource.volume = MAX_MUSIC_VOLUME;
            }

            if (backgroundMusicChannel.audioSource.volume == MAX_MUSIC_VOLUME)
            {
                backgroundMusicFadingState = FadingState.FadedIn;
            }

        }
        else if (backgroundMusicFadingState == FadingState.FadingOut)
        {
            float increasingValue = Time.deltaTime*fadeSpeed;
            // The same clamping as the fade-in, so the volume lands exactly on 0 and the FadedOut
            // check can succeed.
            if (backgroundMusicChannel.audioSource.volume - increasingValue > 0)
            {
                backgroundMusicChannel.audioSource.volume -= increasingValue;
            }
            else
            {
                backgroundMusicChannel.audioSource.volume = 0;
            }

            if (backgroundMusicChannel.audioSource.volume == 0)
            {
                backgroundMusicFadingState = FadingState.FadedOut;
            }
        }
    }

    /// <summary>
    /// External sources are neither created nor pooled here. They are remembered only so that
    /// MuteEffectSounds reaches them, and callers take them back out with
    /// RemoveExternalSFXAudioSource.
    /// </summary>
    public void AddExternalSFXAudioSource(AudioSource audioSource)
    {
        audioSource.mute = soundEffectsMuted;
        this.externalAudioSources.Add(audioSource);
    }

    public void RemoveExternalSFXAudioSource(AudioSource audioSource)
    {
        this.externalAudioSources.Remove(audioSource);
    }

    public void AdjustBackgroundVolume(float volume)
    {
        backgroundMusicChannel.audioSource.volume = volume;
    }

    public void FadeInBackgroundMusic(string path, float fadeSpeed)
    {
        // The coroutine runs on the Master component because this class is not a MonoBehaviour and
        // cannot start coroutines itself.
        game.StartCoroutine (FadeInBackgroundMusicDelayed (path, fadeSpeed));
    }

    private IEnumerator FadeInBackgroundMusicDelayed(string path, float fadeSpeed)
    {
        this.fadeSpeed = fadeSpeed;

        // The do-while form waits at least one frame even when the volume is already 0. The loop
        // uses the parameter, while the field set above is what Update uses for the later fade-in.
        do
        {
            backgroundMusicChannel.audioSource.volume -= fadeSpeed * Time.deltaTime;
            backgroundMusicChannel.audioSource.volume = Mathf.Clamp01(backgroundMusicChannel.audioSource.volume);
			yield return null;
        }while (backgroundMusicChannel.audioSource.volume > 0);

        backgroundMusicChannel.audioSource.volume = 0;

        // Music is loaded from "Audio/", unlike effects, which come from "Sound/". Once the clip
        // starts at volume 0, setting FadingIn hands the fade-in over to Update.
        backgroundMusicChannel.audioSource.clip = (AudioClip)Resources.Load("Audio/" + path);
        backgroundMusicChannel.audioSource.loop = true;
        backgroundMusicChannel.audioSource.playOnAwake = true;
        backgroundMusicChannel.audioSource.Play();
        backgroundMusicFadingState = FadingState.FadingIn;

        yield return null;
    }

    public void StopBackgroundMusic()
    {
        // This silences the AudioSource as well as zeroing the MusicChannel field.
        backgroundMusicChannel.volume = 0;
        backgroundMusicChannel.audioSource.volume = 0;
        backgroundMusicFadingState = FadingState.FadedOut;
    }

    public void SetBackgroundMusicPaused(bool paused)
    {
        backgroundMusicPaused = paused;

        if (paused)
        {
            backgroundMusicChannel.audioSource.Pause();
        }
        else
        {
            backgroundMusicChannel.audioSource.Play();
        }
    }

    public void FadeOutBackgroundMusic()
    {
        FadeOutBackgroundMusic(DEFAULT_FADE_SPEED);
    }

    /// <summary>
    /// Only records the speed and state; Update performs the actual fade on later frames.
    /// </summary>
    public void FadeOutBackgroundMusic(float fadeSpeed)
    {
        this.fadeSpeed = fadeSpeed;
        backgroundMusicFadingState = FadingState.FadingOut;
    }

    public FadingState GetBackgroundFadingState()
    {
        return backgroundMusicFadingState;
    }

    /// <summary>
    /// Returns the first source that is not playing. A looping source keeps playing, so it is never
    /// handed out again until something stops it.
    /// </summary>
    private AudioSource GetSilent2DAudioSource()
    {
        for (int i = 0; i < twoDAudioSources.Count; i++)
        {
            if (!twoDAudioSources[i].isPlaying)
            {
                return twoDAudioSources[i];
            }
        }

        return this.New2DAudioSource();
    }

    private AudioSource GetSilent3DAudioSource()
    {
        for (int i = 0; i < threeDAudioSources.Count; i++)
        {
            if (!threeDAudioSources[i].isPlaying)
            {
                return threeDAudioSources[i];
            }
        }

        return this.New3DAudioSource();
    }

    /// <summary>
    /// Returns false when the source was not being tracked.
    /// </summary>
    public bool ReleaseMoving3DAudioSource(AudioSource audioSource)
    {
        return movingAudioSources.Remove(audioSource);
    }

    public void CleanMoving3DAudioSources()
    {
        // Comparing with null uses Unity's equality, so destroyed components are removed along
        // with sources that have finished playing.
        movingAudioSources.RemoveAll(a => a == null || !a.isPlaying);
    }

    private float GetPitch(bool isRandom)
    {
        // A random pitch falls between 0.9 and 1.1, that is within 10% of normal.
        if (isRandom)
            return UnityEngine.Random.Range(0.9f, 1.1f);
        else
            return 1.0f;
    }

    /// <summary>
    /// This overload takes a bool for random pitch. The public overload takes an exact float pitch,
    /// so the argument type decides which one a call reaches.
    /// </summary>
    private AudioSource PlayStationary3DSoundClip(Vector3 position, string fileLocation, bool loopEnabled, bool randomPitch)
    {
        AudioSource audioSource = GetSilent3DAudioSource();

        audioSource.transform.position = position;

        this.PlaySoundClip(audioSource, fileLocation, loopEnabled, GetPitch(randomPitch));

        return audioSource;
    }

    public AudioSource PlayStationary3DSoundClip(Vector3 position, string fileLocation, bool loopEnabled, float pitch)
    {
        AudioSource audioSource = GetSilent3DAudioSource();

        audioSource.transform.position = position;


        this.PlaySoundClip(audioSource, fileLocation, loopEnabled, pitch);
        audioSource.pitch = pitch;
        return audioSource;
    }

    /// <summary>
    /// The caller supplies the source, for example one attached to a moving object. It is added to
    /// the tracked list even when effect sound is off, because the early return happens inside
    /// PlaySoundClip.
    /// </summary>
    private void PlayMoving3DSoundClip(AudioSource audioSource, string fileLocation, bool loopEnabled, bool randomPitch)
    {
        this.PlaySoundClip(audioSource, fileLocation, loopEnabled, GetPitch(randomPitch));
        audioSource.minDistance = 100f;
        movingAudioSources.Add(audioSource);
    }

    public void PlayDelayedSoundClip(string fileLocation, bool randomPitch = false, float waitForSeconds = 0f)
    {
        game.StartCoroutine(DelayedSoundClip(fileLocation, randomPitch, waitForSeconds));
    }

    public IEnumerator DelayedSoundClip(string fileLocation, bool randomPitch, float waitForSeconds)
    {
        yield return new WaitForSeconds(waitForSeconds);
        this.PlaySoundClip(fileLocation, false, randomPitch);
    }

    public AudioSource PlaySoundClip(string fileLocation, bool randomPitch)
    {
        return PlaySoundClip(fileLocation, false, randomPitch);
    }

    public AudioSource PlaySoundClip(string fileLocation, bool loopEnabled, bool randomPitch)
    {
        AudioSource audioSource = GetSilent2DAudioSource();

        this.PlaySoundClip(audioSource, fileLocation, loopEnabled, GetPitch(randomPitch));

        return audioSource;
    }

    /// <summary>
    /// This is the common path for every effect. When effect sound is off it returns without
    /// loading or playing anything, yet the public callers still return the unused pooled source.
    /// </summary>
    private void PlaySoundClip(AudioSource audioSource, string fileLocation, bool loopEnabled, float pitch)
    {
        if (!Profile.SoundOn)
        {
            return;
        }

        string path = "Sound/" + fileLocation;

        audioSource.pitch = pitch;
        audioSource.dopplerLevel = 0f;
        audioSource.clip = (AudioClip)Resources.Load(path);
        audioSource.loop = loopEnabled;
        // The volume is reset on each play, so a source only keeps a quieter level until its next
        // use.
        audioSource.volume = SFX_VOLUME;
        audioSource.Play();
    }

    public void MuteBackgroundSound()
    {
        backgroundMusicChannel.audioSource.mute = true;
    }

    public void UnMuteBackgroundSound()
    {
        backgroundMusicChannel.audioSource.mute = false;
    }

    public void MuteEffectSounds()
    {
        this.MuteEffectSounds(true, false);
    }

    public void UnMuteEffectSounds()
    {
        this.MuteEffectSounds(false, false);
    }

    /// <summary>
    /// With onlyForLoopingSounds true, only looping sources change and the remembered flag stays as
    /// it was, so new sources do not inherit that mute. The tutorial voice is paused on every call,
    /// including when unmuting.
    /// </summary>
    public void MuteEffectSounds(bool mute, bool onlyForLoopingSounds)
    {
        Tutorial.PauseDialogue();
        if (!onlyForLoopingSounds)
        {
            this.soundEffectsMuted = mute;
        }

        foreach (AudioSource audioSource in twoDAudioSources)
        {
            if(!onlyForLoopingSounds || audioSource.loop)
            {
                audioSource.mute = mute;
            }
        }

        foreach (AudioSource audioSource in threeDAudioSources)
        {
            if (!onlyForLoopingSounds || audioSource.loop)
            {
                audioSource.mute = mute;
            }
        }

        foreach (AudioSource audioSource in movingAudioSources)
        {
            if (!onlyForLoopingSounds || audioSource.loop)
            {
                audioSource.mute = mute;
            }
        }

        foreach (AudioSource audioSource in externalAudioSources)
        {
            if (!onlyForLoopingSounds || audioSource.loop)
            {
                // External sources also get their volume set to 0 or SFX_VOLUME, because nothing
                // in PlaySoundClip resets their volume.
                audioSource.volume = mute ? 0 : SFX_VOLUME;
                audioSource.mute = mute;
            }
        }
    }

    /// <summary>
    /// Loads the clip only to read its length. When the clip is missing it logs a warning and
    /// returns 0, so any delay based on this value becomes zero.
    /// </summary>
    public float GetAudioLength(string clipName)
    {
        string path = "Sound/" + clipName;
        AudioClip clip = (AudioClip)Resources.Load(path);

        if(clip == null)
        {
            Debug.LogWarning("Trying to get audio length of a null sound clip, name: " + clipName);
            return 0;
        }

        return clip.length;
    }
}
