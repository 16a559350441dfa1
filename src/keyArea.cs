using UnityEngine;

/// <summary>
/// The part of a room where its key may lie. The spot is drawn with Common.RndMap, so the same
/// map seed gives the same dungeon.
/// </summary>
public class keyArea : MonoBehaviour {

	public Vector3 getRndPos(){
		Bounds box = GetComponent<MeshRenderer>().bounds;
		return new Vector3(box.min.x + Common.RndMap(box.size.x), box.center.y, box.min.z + Common.RndMap(box.size.z));
	}
}
