using UnityEngine;

/// <summary>
/// The shield of the shield guard: it follows the bone it is given every tick, as Attachment
/// follows its parent, and removes itself once that bone is gone.
/// </summary>
public class SolidShield : GameObj {

	public GameObject attachObj;

	// Use this for initialization
	void Start () {
		base.Start();
		InvokeRepeating("Tick", 0.02f, 0.02f);
	}

	void Tick () {
		if(attachObj == null){
			Destroy(gameObject);
		}else{
			transform.position = attachObj.transform.position;
			transform.eulerAngles = attachObj.transform.eulerAngles;
		}
	}
}
