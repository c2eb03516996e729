using UnityEngine;

public class transform23 : MonoBehaviour {
	public Transform cellObj;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Copies the cell's local x/y onto this object's x/z, keeping its own height.
		Vector3 newPos = this.transform.position;
		newPos.x = cellObj.localPosition.x;
		newPos.z = cellObj.localPosition.y;
		this.transform.position =newPos;
		
	}
}
