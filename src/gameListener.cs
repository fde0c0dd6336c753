/*
 * Serves as a base for scene components that react to entity events. Subclasses implement the
 * three handlers, whose signatures match GameInstance's events, and may track their objects by id
 * in gameObjects. Config lookups go through GameInstance.instance, so they need a GameInstance
 * built first.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class gameListener : MonoBehaviour
{
	public abstract void OnEntitySpawn(int id, short entityType, Properties p);
	public abstract void OnEntityDespawn(int id, Properties p);
	public abstract void OnEntityUpdate(int id, Properties p);
	public Dictionary<int, GameObject> gameObjects = new Dictionary<int, GameObject>();
	//Gives a delegate access to the config
	public PropertyClassification getConfig(string s) {
        GameInstance gi = GameInstance.instance;
        PropertyClassification c;
        gi.configMap.TryGetValue(s, out c);
        if (c == null)
        {
            // Unknown names are logged and yield null.
            print("UNABLE TO FIND TYPE " + s);
        }
        return c;
    }
    public PropertyClassification getConfig(int i)
    {
        GameInstance gi = GameInstance.instance;
        PropertyClassification c;
        gi.configMapInt.TryGetValue(i, out c);
        if (c == null)
        {
            print("UNABLE TO FIND TYPE " + i);
        }
        return c;
    }

	public virtual void OnConnected() {

	}

	public virtual void OnDisconnected() {

	}

	public static void print(string s) {
		MonoBehaviour.print(s);
	}

	//Gives a delegate access to the destroyEntity method
	public void destroyEntity(GameObject go) {
		GameInstance.destroyEntity(go);
	}

	//Shortcut for gameObjects.tryget()
	public GameObject getGO(int id) {
		GameObject go = null;
		gameObjects.TryGetValue(id, out go);
		return go;
	}

	//Allow emitters to continue playing and fade out before being removed
	public void removeEmittingEntityAfterTime(GameObject go, float time) {
		//Add a remover
		go.AddComponent<RemoveAfterTime> ();

		//Get removed after the given time
		go.GetComponent<RemoveAfterTime> ().killTime = time;

		//Stop emitting
		List<ParticleSystem> particles = new List<ParticleSystem> ();
		// Gathers the root and every descendant so that all emission stops, letting live particles
		// finish before RemoveAfterTime removes the object.
		addParticleSystemsRecursive (particles, go.transform);
		foreach (ParticleSystem ps in particles) {
			// emission is a struct handle, but setting enabled through this copy still changes the
			// system.
			var e = ps.emission;
			e.enabled = false;
		}
	}

	public static void addParticleSystemsRecursive(List<ParticleSystem> particles, Transform t) {
		ParticleSystem ps = t.GetComponent<ParticleSystem> ();
		if (ps != null) {
			particles.Add (ps);
		}
		foreach (Transform t2 in t) {
			addParticleSystemsRecursive(particles, t2);
		}
	}
}
