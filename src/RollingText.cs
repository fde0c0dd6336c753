/*
 * Animates a UI Text so its number rolls toward a target. startRoll sets the start value, end
 * value and an optional prefix and suffix. Each frame after timePerRoll has passed, roll moves
 * current about 97% of the remaining way to end, and the rounded value is shown between prefix and
 * suffix. Rolling from 0 to 100 shows 97 on the first step.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class RollingText : MonoBehaviour {

    Text text;
    float lastTime;
    int start, end;
    [SerializeField]
    float timePerRoll = 0.01f;
    [SerializeField]
    string prefix = string.Empty;
    [SerializeField]
    string suffix = string.Empty;

    float current;
	// Use this for initialization
	public void Start () {
        text = GetComponent<Text>();
	}

    void reset() {
        // Clearing prefix and suffix also discards the inspector values; startRoll puts back only
        // the arguments that are not null.
        lastTime = Time.fixedTime;
        prefix = string.Empty;
        suffix = string.Empty;
        current = 0;
    }

    public void setValue(int val) {
        end = val;
        // Only the target changes and current is kept, so the count rolls on from where it is.
        lastTime = Time.fixedTime;
    }

    public void startRoll(int startValue, int endValue, string prefix, string suffix) {
        reset();
        if(prefix != null)
            this.prefix = prefix;
        if (suffix != null)
            this.suffix = suffix;
        current = start = startValue;
        end = endValue;
        lastTime = Time.fixedTime;
    }
	
	// Update is called once per frame
	void Update () {
		// lastTime changes only in startRoll and setValue, so once timePerRoll has passed the roll
		// runs every frame.
		if(lastTime + timePerRoll < Time.fixedTime) {
            roll();
            text.text = prefix + Mathf.RoundToInt(current).ToString() + suffix;
            
        }
	}

    void roll() {
        current = (current * 0.03f + end) / 1.03f;
    }
}
