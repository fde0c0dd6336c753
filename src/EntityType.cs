/*
 * Tags a game object with an integer entity type code.
 */
using UnityEngine;

public class EntityType : MonoBehaviour
{
	public int entityType;
}
