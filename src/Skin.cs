/*
 * One selectable entry in the skin list. Start finds the child objects by name (Blocker,
 * SkinButton and its Image child) and keeps the skin sprite. The barrel colour comes from the
 * inspector. SkinManager reads these values and swaps the button sprite to mark the selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class Skin : MonoBehaviour {

    GameObject interactableLayer;
    Image selectedSprite;
    Sprite sprite;
    [SerializeField]
    Color barrelColor;

    // Use this for initialization
    void Start () {
        interactableLayer = transform.Find("Blocker").gameObject;
        selectedSprite = transform.Find("SkinButton").GetComponent<Image>();
        sprite = selectedSprite.transform.Find("Image").GetComponent<Image>().sprite;
    }

    // Update is called once per frame
    void Update () {
		
	}

    public Color getColor() {
        return barrelColor;
    }

    public Sprite getSprite() {
        return sprite;
    }

    public void setSelected(Sprite s) {
        selectedSprite.sprite = s;
    }

    public void changeInteractable(bool b) {
        if(interactableLayer == null) {
            // SkinManager can call this before this object's Start has run, so the lookups are
            // done on demand.
            Start();
        }
        interactableLayer.SetActive(b);
    }
}
