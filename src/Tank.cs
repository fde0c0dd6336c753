/*
 * Drives a tank's visuals from properties: skin swaps the body sprite and barrel tint from
 * SkinManager, pos and the two angles go through an entitySmoothingScript when present or
 * otherwise set transforms directly, and radius sets the body and barrel scale. Reset reapplies
 * the name and reassigns each property to itself so that stored values reach the transforms; Start
 * calls it. Update rescales every frame and refreshes the name label whenever its text differs
 * from name.
 */
using UnityEngine;
public class Tank : MonoBehaviour
{
	public string name;
	public int id;
	public bool isDead;

	// properties and their backing fields
	private byte _skin;
	public byte skin
	{
		get { return _skin; }
		set
		{
			renderer.Find("body").Find("tankSkin").GetComponent<SpriteRenderer>().sprite = SkinManager.instance.getSkin(value);
			barrel.Find("barrelBlue").GetComponent<SpriteRenderer>().color = SkinManager.instance.getColor(value);
			_skin = value;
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

    public Transform getBarrelEnd()
    {
        // Finds the barrel end by a path from the tank root, unlike getBarrelPos, which starts
        // from the barrel field.
        return transform.Find("BarrelRotator/barrelBlue/BarrelEnd");
    }



    private float _angle;
	public float angle
	{
		get { return _angle; }
		set
		{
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

	private float _radius;
	public float radius
	{
		get { return _radius; }
		set
		{
			_radius = value;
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
	public void Reset()
	{
		refreshName();
		pos = pos;
		angle = angle;
		barrelAngle = barrelAngle;
	}
	void Start()
	{
		Reset();
	}

	void Update()
	{
		updateScale();

		// Compared every frame so that a name changed after Start still reaches the label; this
		// needs nameGO to carry a TextMesh.
		if (nameGO.GetComponent<TextMesh>().text != name)
		{
			refreshName();
		}
	}

	public Vector3 getBarrelPos()
	{
		return barrel.Find("barrelBlue").Find("BarrelEnd").transform.position;
	}

	Vector3 getVec(float val)
	{
		return new Vector3(val, val, val);
	}
	private void updateScale()
	{
		Vector3 newVec;
		if (radius <= 0)
		{
			newVec = new Vector3(0, 0, 0);
		}
		else
		{
			newVec = new Vector3(radius, radius, 1);
		}
		// Scale is set at once rather than eased: a radius of 2 gives 2.4 for x and y and 1.2 for
		// z, and a zero or negative radius hides the body at scale 0.
		renderer.localScale = barrel.localScale = newVec * 1.2f;
		Transform tr = transform.Find("nameDist").Find("name");
		tr.localPosition = new Vector3(0, barrel.localScale.y + 0.5f, 1);
		// The cast comes before the division, so sorting rises one step per 3 whole radius units;
		// a radius of 7.9 gives 7 / 3 = 2.
		int baseSort = -32768 + (int)radius / 3;
		renderer.Find("body").GetComponent<SpriteRenderer>().sortingOrder = baseSort;
		renderer.Find("body").Find("tankSkin").GetComponent<SpriteRenderer>().sortingOrder = baseSort;
		renderer.Find("body").Find("tankDetail").GetComponent<SpriteRenderer>().sortingOrder = baseSort + 1;
		barrel.Find("barrelBlue").GetComponent<SpriteRenderer>().sortingOrder = baseSort + 2;
		TextMesh mesh = transform.Find("nameDist/name").GetComponent<TextMesh>();
		// Larger tanks get a slightly more negative depth offset for their labels, and character
		// size tracks radius so that the text scales with the tank.
		mesh.offsetZ = -10 - (radius/1000);
		mesh.characterSize = radius * 0.5f;
	}
}
