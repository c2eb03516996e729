/*
 * Holds references to the two background halves and a placement point, with no behaviour of its
 * own.
 */
using UnityEngine;

namespace Assets.game.views.Map
{
    public class BackgroundController : MonoBehaviour
    {
        public GameObject LeftBack;
        public GameObject RightBack;
        public GameObject Comet_Placer;
    }
}
