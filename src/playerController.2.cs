using UnityEngine;

/// <summary>
/// Contract for controllers that are given a player object and then report its position.
/// </summary>
public interface playerController
{
    void setPlayer(GameObject go);
    void sendPosition();
}
