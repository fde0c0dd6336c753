/*
 * Eases an object's transform toward positions and rotations set over the network. SetPosition and
 * SetAngle record targets and arrival times in DateTime ticks, and Update moves the transform a
 * fixed fraction toward them each frame. A zero lastPositionTime or lastAngleTime means nothing
 * has arrived yet: the next set snaps instead of easing, and Update leaves that part alone.
 * reset() returns the object to that state.
 */
using UnityEngine;
using System;

public class entitySmoothingScript : MonoBehaviour
{
    public static float timeDelay = 0;
    const float extrapolateAmount = 2;
    public bool extrapolate = false;
    public long lastPositionTime = 0;
    public long lastAngleTime = 0;
    /// <summary>
    /// Measured in 100 ns ticks, so 400000 is 40 ms.
    /// </summary>
    float averagePositionSetTime = 400000;
    float averageAngleSetTime = 400000;
    Vector3 targetPosition;
    Vector3 lastRecievedPosition;
    Vector3 lastRecievedAngle;
    Vector3 currentPosition;
    Vector3 currentAngle;
    public float amountToMoveTowards = 0.75f;
    Vector3 lastSet = Vector3.zero;
    public void SetPosition(Vector3 position)
    {
        long newTime = DateTime.Now.Ticks;
        if (lastPositionTime != 0L)
        {
            //Calculate the time between this and last position update
            int timeToSetThisPosition = (int)(newTime - lastPositionTime);
            // Gaps over three times the average get weight 1/41 instead of 1/6, so one stall
            // barely shifts it: an average of 400000 and a gap of 2000000 give about 439024.
            if (timeToSetThisPosition > averagePositionSetTime * 3)
            {
                averagePositionSetTime = (averagePositionSetTime * 40 + timeToSetThisPosition) / 41;
            }
            else
            {
                averagePositionSetTime = (averagePositionSetTime * 5 + timeToSetThisPosition) / 6;
            }

            //Save the current position
            currentPosition = transform.position;
            //Check if we should just teleport
            if ((currentPosition - position).magnitude > 20)
			{
				transform.position = currentPosition = position;
            }
            averagePositionSetTime = 400000;
        }
        else
        {
            //Teleport without moving if this is the first time setting the position
            transform.position = currentPosition = position;
        }
        lastPositionTime = newTime;
        targetPosition = position;
        if (!extrapolate)
        {
			lastRecievedPosition = position;
        }
        else
        {
            targetPosition = Vector3.Lerp(lastRecievedPosition, position, extrapolateAmount + timeDelay / averagePositionSetTime);
        }
    }


    public void SetAngle(Vector3 angle)
    {
        long newTime = DateTime.Now.Ticks;
        if (lastAngleTime != 0L)
        {
            //Calculate the time between this and last angle update
            int timeToSetThisAngle = (int)(newTime - lastAngleTime);
            if(averageAngleSetTime == 0)
            {
                averageAngleSetTime = timeToSetThisAngle;
            } else
            {
                averageAngleSetTime = (averageAngleSetTime * 5 + timeToSetThisAngle) / 6;
            }
            //Save the current angle
            currentAngle = transform.eulerAngles;
        }
        else
        {
            //Rotate without turning if this is the first time setting the angle
            transform.eulerAngles = currentAngle = angle;
        }
        lastAngleTime = newTime;
        lastRecievedAngle = angle;
    }
    public void SetPositionAndAngle(Vector3 position, Vector3 angle)
    {
        SetPosition(position);
        SetAngle(angle);
    }
    void tryUpdatePosition()
    {
        // Covers one eleventh of the remaining distance per frame, so the pace depends on frame
        // rate: 11 units away moves 1 unit.
        transform.position = (transform.position * 10 + targetPosition) / 11;
        lastSet = transform.position;
    }

    void tryUpdateAngle()
    {
        currentAngle = transform.eulerAngles;
        currentAngle.z %= 360;
        lastRecievedAngle.z %= 360;
        // Only z is wrapped so the blend takes the short way: current 350 and target 10 make
        // current -10, giving (-50+10)/6, about -6.7 degrees.
        if (currentAngle.z > lastRecievedAngle.z + 180)
        {
            currentAngle.z -= 360;
        }
        if (currentAngle.z < lastRecievedAngle.z - 180)
        {
            currentAngle.z += 360;
        }
        transform.eulerAngles = (currentAngle * 5 + lastRecievedAngle) / 6;
    }

    void Update()
    {
        if (lastPositionTime > 0)
        {
            tryUpdatePosition();
        }
        if (lastAngleTime > 0)
        {
            tryUpdateAngle();
        }
    }
    public void reset() {
		lastPositionTime = lastAngleTime = 0;
	}
}
