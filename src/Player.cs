/*
 * Drives a player's visuals from properties: color swaps the skin sprite and barrel tint from
 * SkinManager, pos and the two angles go through an entitySmoothingScript when one is attached and
 * otherwise set transforms directly, and size sets the target scale. Start reassigns each property
 * to itself so that stored values reach the transforms. Update eases the scale every frame and
 * also adjusts the name label height and the sprite sorting orders.
 */
using UnityEngine;
public class Player : MonoBehaviour
{
    public string name;
	public int id;

	// properties and their backing fields
	private byte _color;
	public byte color
	{
		get { return _color; }
		set
		{
			renderer.Find("body").Find("tankSkin").GetComponent<SpriteRenderer>().sprite = SkinManager.instance.getSkin(value);
			barrel.Find("barrelBlue").GetComponent<SpriteRenderer>().color = SkinManager.instance.getColor(value);
			_color = value;
		}
	}
	private Vector3 _pos;
	public Vector3 pos
	{
		get { return _pos; }
		set
		{
			entitySmoothingScript smoothScript = GetComponent<entitySmoothingScript>();
			if (smoothScript != null)
			{
				smoothScript.SetPosition(value);
			}
			else
			{
				transform.position = value;
			}

			_pos = value;
		}
	}
	private float _angle;
	public float angle
	{
		get { return _angle; }
		set
		{
			// Only the renderer child rotates here, so body angle and barrelAngle stay
			// independent.
			entitySmoothingScript smoothscript = renderer.GetComponent<entitySmoothingScript>();
			if (smoothscript != null)
			{
				smoothscript.SetAngle(new Vector3(0, 0, value));
			}
			else
			{
				renderer.eulerAngles = new Vector3(0, 0, value);
			}

			_angle = value;
		}
	}
	private float _barrelAngle;
	public float barrelAngle
	{
		get { return _barrelAngle; }
		set
		{
			entitySmoothingScript smoothscript = barrel.GetComponent<entitySmoothingScript>();
			if (smoothscript != null)
			{
				smoothscript.SetAngle(new Vector3(0, 0, value));
			}
			else
			{
				barrel.eulerAngles = new Vector3(0, 0, value);
			}

			_barrelAngle = value;
		}
	}

	public GameObject nameGO;

	public Transform renderer;
	public Transform barrel;

	private int _size;
	public int size
	{
		get { return _size; }
		set
		{
			_size = value;
			updateScale();
		}
	}
	public void refreshName()
	{
		if (nameGO != null && nameGO.GetComponent<TextMesh>() != null && name != null)
		{
			nameGO.GetComponent<TextMesh>().text = name;
		}
	}
	void Start ()
	{
		refreshName();
		pos = pos;
		angle = angle;
		barrelAngle = barrelAngle;
	}
	
	void Update ()
	{
		updateScale();
	}

	public Vector3 getBarrelPos()
	{
		return barrel.Find("barrelBlue").Find("BarrelEnd").transform.position;
	}

	Vector3 getVec(float val)
	{
		return new Vector3(val, val, val);
	}
	Vector3 scale(Vector3 v, float val)
	{
		return new Vector3(v.x * val, v.y * val, v.z * val);
	}
	Vector3 add(Vector3 v, Vector3 v2)
	{
		return new Vector3(v.x + v2.x, v.y + v2.y, v.z + v2.z);
	}
	private void updateScale()
	{
		Vector3 newVec;
		if (size == 0)
		{
			newVec = new Vector3(0, 0, 0);
		}
		else
		{
			// Scale grows with the square root of size: with a sizeMultiplier of 0.1 and a size of
			// 100, the target is 1 + 10 × 0.1 = 2.
			newVec = new Vector3(1 + Mathf.Sqrt(size) * Logic.sizeMultiplier,
				1 + Mathf.Sqrt(size) * Logic.sizeMultiplier, 1);
		}
		// The scale eases toward the target each frame as new = (old×15 + target)/16, so going
		// from 1 toward 2 it passes 1.0625 and then about 1.121. Renderer and barrel share the
		// result.
		barrel.localScale = renderer.localScale = scale(add(scale(barrel.localScale, 15), newVec), 0.0625f);
		Transform tr = transform.Find("nameDist").Find("name");
		tr.localPosition = new Vector3(0, 2 * barrel.localScale.y / 3, 1);

		// Larger players sort above smaller ones, one step per 3 size units, starting from the
		// lowest sortingOrder; the detail and the barrel sit 1 and 2 steps above the body.
		int baseSort = -32768 + (size/3);
		renderer.Find("body").GetComponent<SpriteRenderer>().sortingOrder = baseSort;
		renderer.Find("body").Find("tankSkin").GetComponent<SpriteRenderer>().sortingOrder = baseSort;
		renderer.Find("body").Find("tankDetail").GetComponent<SpriteRenderer>().sortingOrder = baseSort+1;
		barrel.Find("barrelBlue").GetComponent<SpriteRenderer>().sortingOrder = baseSort+2;
	}
}
