/*
 * Drives the pre-game menu. It swaps the menu and in-game windows as GameNetworkLogic's play state
 * changes, keeps the play button in step with Networking's connection status, and turns a gun
 * barrel toward the mouse. Pressing play goes through TryPlay, which may show an advert instead.
 * Otherwise it goes through SkipAdPlay, which routes through TutorialManager before saving the
 * name and asking Networking to spawn the player. Each transition into play raises the counter in
 * PlayerPrefsHandler that TryPlay uses for its advert rule.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Pregame : MonoBehaviour {
    [SerializeField]
    GameObject PregameWindow;
    [SerializeField]
    GameObject InGameWindow;
    [SerializeField]
    InputField nameInput;
    [SerializeField]
    Button playButton;
    [SerializeField]
    List<GameObject> MobileOnly = new List<GameObject>();
    [SerializeField]
    List<GameObject> WebOnly = new List<GameObject>();
    [SerializeField]
    Transform barrel;


    public static string playerName = string.Empty;
    float gunTurnSpeed = 3f;
    public static Pregame instance;
    bool connected;
    bool lastPlayState;
    /// <summary>
    /// With a threshold of 3, every third counted play can trigger an advert (see TryPlay).
    /// </summary>
    int adThreshold = 3;
    private static System.Action ab;


    void Start () {
        instance = this;
        // Here MobileOnly objects are always shown and WebOnly objects always hidden, whatever the
        // platform.
        foreach (GameObject g in MobileOnly) {
            g.SetActive(true);
        }
        foreach(GameObject g in WebOnly) {
            g.SetActive(false);
        }
        PregameWindow.SetActive(true);
        InGameWindow.SetActive(false);
        syncPlayerName();
        GameNetworkLogic.OnLocalStateChange += ToggleMenu;
        Networking.ConnectedStatus += connectedStatus;
    }

    void OnDestroy() {
        GameNetworkLogic.OnLocalStateChange -= ToggleMenu;
        Networking.ConnectedStatus -= connectedStatus;
    }
	
	// Update is called once per frame
	void Update () {
        float gunDirection = barrel.eulerAngles.z;

        Vector2 mouseDirection = (new Vector2(Input.mousePosition.x, Input.mousePosition.y) - new Vector2(Screen.width / 2, Screen.height / 2)).normalized;

        // Atan2 gives 0° for a mouse to the right of centre, and the +90 offset converts that to
        // the barrel's z angle. A mouse straight above centre gives 90 + 90 = 180°.
        float newAngle = Mathf.Atan2(mouseDirection.y, mouseDirection.x) * Mathf.Rad2Deg + 90f;

        // Unwraps the target to within 180° of the current angle so the barrel turns the short
        // way. For example, current 350 and target 10 becomes 370, a 20° turn.
        while (newAngle < gunDirection - 180f)
            newAngle += 360f;
        while (newAngle > gunDirection + 180f)
            newAngle -= 360f;

        // Turns at most gunTurnSpeed (3°) per frame, and snaps to the target once it is closer
        // than that.
        if (Mathf.Abs(newAngle - gunDirection) < gunTurnSpeed)
            gunDirection = newAngle;
        else
            gunDirection += gunTurnSpeed * Mathf.Sign(newAngle - gunDirection);

        // % keeps the sign of a negative angle, so the result is shifted back into the range 0 to
        // 360.
        gunDirection %= 360f;
        if (gunDirection < 0f)
            gunDirection += 360f;

        barrel.eulerAngles = new Vector3(0, 0, gunDirection);
    }

    public void connectedStatus(bool b) {
        connected = b;
        playButton.interactable = b;
        playButton.GetComponentInChildren<Text>().text = b ? "Play" : "Connecting...";
    }

    public void visibilityToggle(bool val) {
        PregameWindow.SetActive(val);
        InGameWindow.SetActive(!val);
    }

    void syncPlayerName() {
        playerName = PlayerPrefsHandler.getName();
        nameInput.Select();
        nameInput.text = playerName;
    }

    void ToggleMenu() {
        PregameWindow.SetActive(!GameNetworkLogic.playing);
        InGameWindow.SetActive(GameNetworkLogic.playing);

        // Only the change from not playing to playing counts, so repeated state events while
        // already playing do not raise the counter.
        if (lastPlayState != GameNetworkLogic.playing && GameNetworkLogic.playing) {
            PlayerPrefsHandler.setAdCount(PlayerPrefsHandler.getAdCount() + 1);
        }
        lastPlayState = GameNetworkLogic.playing;
    }

    public void updatePlayerName(string s) {
        playerName = s;
    }

    public void SkipAdPlay() {
        // The spawn steps are passed as the callback, so on a first run they wait until the
        // tutorial is dismissed.
        TutorialManager.instance.showTutorial(()=> { 
            PlayerPrefsHandler.setName(playerName);
            Networking.gameSendTrySpawn(playerName);
            AnalyticsLocal.Play();
        });
    }

    public void TryPlay() {
        // An advert is shown only when connected, not unlocked, and the counter is a nonzero
        // multiple of 3. Counters of 3 or 6 show an ad. Counters of 0, 4 or 5 go straight to play.
        // The advert branch does not call SkipAdPlay here.
        if (connected && PlayerPrefsHandler.getAdCount() % adThreshold == 0 && PlayerPrefsHandler.getAdCount() != 0 && !PlayerPrefsHandler.getHasUnlocked()) {
            Ads.instance.ShowAd();
        } else {
            SkipAdPlay();
        }
    }
}
