using UnityEngine;

public class followTransform : MonoBehaviour {
	public Transform followObj;
	private UnityEngine.NavMeshAgent agent;
	// Use this for initialization
	void Start () {
		agent = (UnityEngine.NavMeshAgent)this.GetComponent(typeof(UnityEngine.NavMeshAgent));
	}

	// Update is called once per frame
	void Update () {
		// Re-targets every frame so the agent keeps up with a moving followObj.
		agent.SetDestination(followObj.position);
	}
	}
