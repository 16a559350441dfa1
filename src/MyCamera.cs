/*
 * Camera helper whose Start publishes it through a static field, then every 0.02 seconds moves the
 * light object onto the main camera; it also places the rig and triggers a shake.
 */
using UnityEngine;
using EZCameraShake;

public class MyCamera : MonoBehaviour {
	public static MyCamera myCamera = null;
	public GameObject[] wallPaper;
	public GameObject light;
	public GameObject[] fxList;
	public GameObject[] cameraList;
	public MyCamera()
    {

    }
	// Use this for initialization
	void Start () {
		myCamera = this;
		InvokeRepeating("Tick", 0.02f, 0.02f);
	}
	
	public static MyCamera getInstance()
    {
		return myCamera;
	}

    void Tick()
    {
        // Skipped when no camera is tagged main.
        if (Camera.main)
        {
            light.transform.position = Camera.main.transform.position;
        }
    }

    public void setPosition(float x, float y, float z)
    {
        this.transform.position = new Vector3(x, y, z);
    }

    public void setPosition(Vector3 pos)
    {
		this.transform.position = pos;
	}

    public void shake()
    {  
        // Needs a CameraShaker on the main camera; the values are magnitude, roughness, and
        // fade-in and fade-out seconds.
        CameraShaker cs = Camera.main.GetComponent<CameraShaker>();
        CameraShakeInstance csi = cs.ShakeOnce(3.29f, 3.43f, 0.1f, 1.5f);
        csi.PositionInfluence = new Vector3(0.35f, 0.45f, 0.35f);
        csi.RotationInfluence = new Vector3(0.35f, 0.45f, 0.35f);
    }
}
