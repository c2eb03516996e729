/*
 * Unity component that only holds an editor-assigned NGUI grid reference.
 */
using UnityEngine;

public class UiResourcesView : MonoBehaviour
{
  public UIGrid grid;
}
