/*
 * Creates Prefab as a child on Awake, anchors the child's UIWidget to this widget with zero
 * offsets, then removes this component.
 */
using UnityEngine;

[RequireComponent(typeof (UIWidget))]
public class UiViewPlacer : MonoBehaviour
{
	public GameObject Prefab;

	public void Awake()
	{
		var placer = GetComponent<UIWidget>();
		var viewObj = NGUITools.AddChild(gameObject, Prefab);
		var viewPlacer = viewObj.GetComponent<UIWidget>();
		if (viewPlacer == null)
			viewPlacer = viewObj.AddComponent<UIWidget>();
		viewPlacer.SetAnchor(placer.gameObject, 0, 0, 0, 0);
		Destroy(this);
	}
}
