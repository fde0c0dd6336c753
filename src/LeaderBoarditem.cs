/*
 * Writes a name and score as "name : score" into this GameObject's Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardItem : MonoBehaviour
{
    private Text text;

    public LeaderBoardItem()
    {
    }

    public void Awake()
    {
        this.text = this.GetComponent<Text>();
    }

    public void SetItem(string name, float score)
    {
        // Skipped if Awake found no Text or has not run yet.
        if (this.text != null)
        {
            this.text.text = name + " : " + score;
        }
    }
}
