/*
 * Spawns a configured prefab as a child of this object and lets dragging this object pan the game
 * camera. It then shifts the sorting order of the spawned renderers and can start an animation on
 * the spawned object; Init does all of this and must run before anything uses the spawned object.
 */
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

public class MapObject : MonoBehaviour
{
    public GameObject Prefab;
    public string AnimatorStateName;
    public int LayerOrder;

    private GameObject _createdObject;

    //====================================
    // [PUBLIC] INIT METHODS START
    //====================================

    public void Init(StateManager stateManager)
    {
        // The camera is found by name, so a scene with no object named GameCamera makes the next
        // line throw.
        var cameraGo = GameObject.Find("GameCamera");
        var dragCamera = cameraGo.GetComponent<UIDraggableCamera>() ?? cameraGo.AddComponent<UIDraggableCamera>();
        var uiDragCamera = gameObject.GetComponent<UIDragCamera>() ?? gameObject.AddComponent<UIDragCamera>();

        uiDragCamera.draggableCamera = dragCamera;

        // ChangeLayer and the animation steps below work on this child, so it must be created
        // first.
        _createdObject = NGUITools.AddChild(gameObject, Prefab);
        _createdObject.transform.localPosition = Vector3.zero;

        ChangeLayer();

        var elementView = _createdObject.GetComponent<ElementView>();

        // An empty state name means no animation is started.
        if (string.IsNullOrEmpty(AnimatorStateName))
        {
            return;
        }

        if (elementView != null)
        {
            elementView.PlayAnyState(AnimatorStateName, false);
            return;
        }
        
        var animator = _createdObject.GetComponent<Animator>();

        if (animator != null)
        {
            animator.SetTrigger(AnimatorStateName);
        }
    }

    private void ChangeLayer()
    {
        // Inactive children are included, and the offset is added to each renderer's order: with
        // LayerOrder 3, a renderer at order 2 ends at 5.
        var renderers = _createdObject.GetComponentsInChildren<Renderer>(true);

        foreach (var rend in renderers)
        {
            rend.sortingOrder += LayerOrder;
        }

        var particles = _createdObject.GetComponentsInChildren<ParticleSystem>(true);

        foreach (var particle in particles)
        {
            // Local simulation keeps emitted particles moving with the spawned object.
            particle.simulationSpace = ParticleSystemSimulationSpace.Local;
        }
    }
}
