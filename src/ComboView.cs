/*
 * Sets Complete to true once a tween calls OnTweenComplete; nothing here resets it.
 */
using UnityEngine;

public class ComboView : MonoBehaviour
{
    public bool Complete { get; private set; }
    
    public void OnTweenComplete()
    {
        Complete = true;
    }
}
