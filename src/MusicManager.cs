/*
 * Plays background music on the required AudioSource and cross-fades between the menu clip and the
 * in-game clip. GameNetworkLogic's state-change event flips inMenu. Update then sees that the
 * loaded clip no longer matches, fades it out along a squared curve, swaps the clip through
 * startPlayCurrent and fades the new one in. The sound setting in PlayerPrefsHandler is read every
 * frame, and the source is held silent while it is off.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour {

    [SerializeField]
    AudioClip menuMusic;

    [SerializeField]
    AudioClip inGameMusic;

    public static MusicManager instance;

    AudioSource src;
    /// <summary>
    /// fade is 0 when steady, runs from 1 down to 0 while fading out, and runs from -1 up to 0
    /// while fading in.
    /// </summary>
    float fade;

    public bool inMenu = true;
    float fadeAmount = 0.02f;

    
    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        GameNetworkLogic.OnLocalStateChange -= updateMusic;
    }

	void Start () {
        src = GetComponent<AudioSource>();
        GameNetworkLogic.OnLocalStateChange += updateMusic;
        startPlayCurrent();
    }

    public void updateMusic() {
        inMenu = !GameNetworkLogic.playing;
    }

    void startPlayCurrent() {
        src.clip = (inMenu) ? menuMusic : inGameMusic;
        // Starting at -1 makes the following frames fade the newly chosen clip in from silence.
        fade = -1f;
        // A muted start plays silently, so the music is there when the sound is turned on.
        if (!PlayerPrefsHandler.getIsSoundEnabled())
            src.volume = 0f;
        src.Play();
    }

    public float maxVolume() {
        // This is read every frame, so the volume cap follows whichever clip is currently loaded.
        return src.clip == inGameMusic ? 0.25f : 0.5f;
    }

    public void Update() {
        if(PlayerPrefsHandler.getIsSoundEnabled()) {
            src.volume = maxVolume();
            if (fade == 0) {
                if ((inMenu && src.clip == inGameMusic) || (!inMenu && src.clip == menuMusic)) {
                    fade = 1f;
                }
            }

            if (fade > 0) {
                fade -= fadeAmount;
                if (fade <= 0)
                    fade = 0;
                // With fadeAmount 0.02 a fade lasts 50 frames. At fade 0.5 the menu clip plays at
                // 0.5² × 0.5 = 0.125.
                src.volume = Mathf.Pow(fade, 2f) * maxVolume();
                if (fade == 0) {
                    startPlayCurrent();
                }
            }
            if (fade < 0) {
                fade += fadeAmount;
                if (fade >= 0)
                    fade = 0;
                src.volume = Mathf.Pow(1f + fade, 2f) * maxVolume();
            }

            // Once playback passes 63.117 s, the menu clip jumps back 32 s, for example from 63.13
            // to 31.13, so that stretch repeats.
            if(src.clip == menuMusic && src.time > 63.117) {
                src.time -= 32f;
            }
        } else {
            src.volume = 0f;
        }
        
    }
}
