/*
 * Manages the skin list in the menu. Skins past the first maxSkinsbeforUnlock stay locked until
 * the unlock flag is set. The selected skin is marked, and its sprite and barrel colour are shown
 * in the pre-game menu. It reacts to PlayerPrefsHandler's unlock and skin events. A tap on a skin
 * only sends the choice through Networking, and the highlight moves when setCurrentSkin raises its
 * event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinManager : MonoBehaviour {
    [SerializeField]
    List<Skin> skinObjects = new List<Skin>();
    [SerializeField]
    int maxSkinsbeforUnlock = 3;
    public Transform parent;
    [SerializeField]
    Sprite selectedSprite;
    [SerializeField]
    Sprite unselectedSprite;

    [SerializeField] Image PreGameMenuImage;
    [SerializeField] Image PreGameMenuBarrelImage;

    [SerializeField] Text adblockText;


    Skin lastSelectedItem;
    Skin selectedItem;
    public static SkinManager instance;
    bool hasUnlocked;
    bool lastState;

    // Use this for initialization
    void Start(){
        instance = this;
        int i = 0;
        foreach (Skin s in skinObjects) {
            // Passing true activates the Blocker layer over that skin. With the default of 3,
            // skins 0 to 2 stay free and index 3 onward is covered until unlocked.
            s.changeInteractable(!PlayerPrefsHandler.getHasUnlocked() && i >= maxSkinsbeforUnlock);
            i++;
        }

        PlayerPrefsHandler.OnHasUnlockedUpdate += unlockSkins;
        PlayerPrefsHandler.OnSkinSelectUpdate += setSelectedSkin;
        setSelectedSkin(PlayerPrefsHandler.getCurrentSkin());

    }

    void OnDestroy() {
        PlayerPrefsHandler.OnHasUnlockedUpdate -= unlockSkins;
        PlayerPrefsHandler.OnSkinSelectUpdate -= setSelectedSkin;
    }

    public Sprite getSkin(int val) {
        // The modulo wraps the id into range; id 7 with 5 skins gives skin 2.
        return skinObjects[val % skinObjects.Count].getSprite();
    }

    public Color getColor(int val) {
        return skinObjects[val % skinObjects.Count].getColor();
    }

    public Sprite getCurrentSkinSprite() {
        return getSkin(PlayerPrefsHandler.getCurrentSkin());
    }

    public Color getCurrentSkinColor() {
        return getColor(PlayerPrefsHandler.getCurrentSkin());
    }

    public void setSelectedSkin(int skin) {
        // The skin argument is ignored and the stored value is reread. This matches the argument
        // because PlayerPrefsHandler writes the value before raising the event.
        selectedItem = skinObjects[PlayerPrefsHandler.getCurrentSkin()];
        selectedItem.setSelected(selectedSprite);
        if(lastSelectedItem != null && lastSelectedItem != selectedItem) {
            lastSelectedItem.setSelected(unselectedSprite);
        }

        lastSelectedItem = selectedItem;
        PreGameMenuImage.sprite = skinObjects[PlayerPrefsHandler.getCurrentSkin()].getSprite();
        PreGameMenuBarrelImage.color = skinObjects[PlayerPrefsHandler.getCurrentSkin()].getColor();
    }

    public void unlockSkins(bool b) {
        int i = 0;
        foreach (Skin s in skinObjects) {
            s.changeInteractable(!PlayerPrefsHandler.getHasUnlocked() && i >= maxSkinsbeforUnlock);
            i++;
        }

        // When the unlock is lost, the choice goes back to skin 0 so a locked skin does not stay
        // selected.
        if(lastState && !b) {
            onSelectSkin(0);
        }

        // The label ties the unlock flag to the adblock check in SocialLinkManager.
        adblockText.text = b? "Skins Enabled" : "Disable Adblock for Skins";
        lastState = b;
    }


    // Update is called once per frame
    void Update () {
	}

    public void onSelectSkin(int id) {
        Networking.selectSkin((byte)id);
    }
}
