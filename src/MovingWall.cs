/*
 * Rotates a zero-damage wall about its vertical axis, turning a further quarter turn each time a
 * randomly timed frame deadline passes.
 */
using UnityEngine;

public class MovingWall : GameObj
{
	public MovingWall()
    {

    }
	
	// Use this for initialization
	void Start ()
    {
        base.Start();
		baseDamage = damage = 0;
		teamID = 0;
        phaseFrame = Common.FrameCount() + Common.Rnd(300, this);
        targetAngle = Common.Rnd(2, this) * Mathf.PI;
		InvokeRepeating("Tick", 0.02f, 0.02f);
	}

    void Tick()
    {
        if (Common.FrameCount() > phaseFrame)
        {
            phaseFrame = Common.FrameCount() + 600 + Common.Rnd(600, this);
            targetAngle += Mathf.PI * 0.5f;
        }
        if (angle < targetAngle)
        {
            // At 0.02 radians per tick, a quarter turn of about 1.571 radians takes 79 ticks,
            // roughly 1.6 seconds.
            angle += 0.02f;
            transform.eulerAngles = new Vector3(0f, angle * 180f / Mathf.PI, 0f);
        }
        else
        {
            angle = targetAngle;
        }
    }
}
