/*
 * Keeps a sprite's displayed height-to-width ratio at targetRatio by setting the x scale from the
 * y scale every frame, in edit mode as well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteResFixer : MonoBehaviour {
    public float targetRatio = 1.7142857f;


    public void fixRatio() {
        SpriteRenderer r = GetComponent<SpriteRenderer>();
        float ratio = r.sprite.rect.height / r.sprite.rect.width;
        float oldY = transform.localScale.y;
        // A sprite twice as tall as wide (ratio 2) with y scale 1 gets an x scale of 2 / 1.7142857
        // ≈ 1.17.
        transform.localScale = new Vector3(oldY * (ratio / targetRatio), oldY, 1f);
    }

    void Update () {

        fixRatio();
	}
}
