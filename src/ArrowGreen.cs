/*
 * Bobs the object back and forth along its own facing direction on a sine wave every 0.02 seconds,
 * and destroys it once a frame deadline passes.
 */
using UnityEngine;

public class ArrowGreen : MonoBehaviour {

	float angle;
	float time;

	Vector3 startPos;

	public int endFrame;
	public bool dontDestory;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		angle = transform.eulerAngles.y / 180f * Mathf.PI;
		// A negative endFrame is left as is, so Tick never destroys the object. Otherwise it
		// expires 540 frames from now.
		if(endFrame >= 0) endFrame = Common.FrameCount() + 9 * 60;
		InvokeRepeating("Tick", 0.02f, 0.02f);
	}
	
	void Tick () {
		time += 0.3f;
		float amp = Mathf.Sin(time) * 0.2f;
		transform.position = new Vector3(startPos.x + Mathf.Sin(angle) * amp, startPos.y, startPos.z + Mathf.Cos(angle) * amp);

		int t = endFrame - Common.FrameCount();
		if(t < 0) t = 0;
		if(endFrame > 0 && Common.FrameCount() > endFrame && !dontDestory){
			Destroy(gameObject);
		}
	}
}
