/*
 * Removes a construction overlay: CloseBuildingConstruction invokes OnCrushedConstruction and then
 * destroys the object, while DestroyWithAnimation only fires the Animator's Construction_Out
 * trigger.
 */
using System;
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiBuildingConstructionController : MonoBehaviour
    {
   
        public Action OnCrushedConstruction;



        public void CloseBuildingConstruction()
        {
            if (OnCrushedConstruction != null)
            {
                OnCrushedConstruction();
            }
            Destroy(gameObject);

    
        }

        public void DestroyWithAnimation()
        {
            // Requires an Animator on the same object; without one GetComponent returns null and
            // SetTrigger throws.
            Animator _animator = GetComponent<Animator>();
            _animator.SetTrigger("Construction_Out");
        }
    }
}
