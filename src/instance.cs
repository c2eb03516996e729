using UnityEngine;

public class instance : MonoBehaviour {
	public GameObject GO;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Spawns GO under the NGUI root, then activates and plays every particle system in it, even
	/// inactive ones.
	/// </summary>
	public void instanceObject(){
		GameObject root = GameObject.Find("UI Root");
		GameObject newGO = NGUITools.AddChild(root, GO);
		ParticleSystem []ps = newGO.GetComponentsInChildren<ParticleSystem>(true);
		foreach(ParticleSystem p in ps){
			p.gameObject.SetActive(true);
			p.Play();
		}
	}
	
}
