/*
 * Shows the tutorial panel once, before the first play. showTutorial stores the callback, then
 * either opens the panel or, if the tutorial was already seen, runs the callback at once.
 * onTutorialClick records the tutorial as seen, hides the panel and runs the stored callback.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour {
    [SerializeField]
    GameObject Parent;
    [SerializeField]
    GameObject Mobile;
    [SerializeField]
    GameObject PC;

    System.Action callback;
    public static TutorialManager instance;

    // Use this for initialization
    void Start () {
        instance = this;
        Parent.SetActive(false);
    }

    public void showTutorial(System.Action callback) {
        this.callback = callback;
        if (!PlayerPrefsHandler.getHasSeenTutorial()) {
            Pregame.instance.visibilityToggle(false);
            Parent.SetActive(true);
            // The mobile layout is shown whatever the platform, and the PC layout stays hidden.
            Mobile.SetActive(true);
            PC.SetActive(false);
        } else {
            callback();
        }
    }

    public void onTutorialClick() {
        PlayerPrefsHandler.setHasSeenTutorial(true);
        Parent.SetActive(false);
        if(callback != null)
            callback();
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
