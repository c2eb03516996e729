/*
 * Places this sprite at the agent's x and z and gives all three sprites one sorting order from the
 * agent's depth.
 */
using UnityEngine;

public class transform32 : MonoBehaviour {
	public Transform agent;
	public SpriteRenderer sprite1;
	public SpriteRenderer sprite2;
	public SpriteRenderer sprite3;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		Vector3 newPos = this.transform.position;
		newPos.x = agent.position.x;
		newPos.y = agent.position.z;
		// An agent z of 200 gives order 1000, so a smaller z draws on top.
		int zInvert = (int)(1200- agent.position.z);
		sprite1.sortingOrder = zInvert;
		sprite2.sortingOrder = zInvert;
		sprite3.sortingOrder = zInvert;
		this.transform.localPosition = newPos;
		
	}
}
