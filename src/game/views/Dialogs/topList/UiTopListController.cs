/*
 * Unity component that holds the NGUI widgets of a leaderboard dialog and forwards its Update and
 * OnDestroy events to callbacks set from outside; TopListBaseView sets onDestroy.
 */
using UnityEngine;
using System;

namespace Assets.game.views.Dialogs.topList
{
    public class UiTopListController : MonoBehaviour
    {

        #region public methods

        public UIScrollView ScrollView;
        public UIGrid Grid;
        public BoxCollider DragCollider;
        public GameObject ConnectObject;
        public GameObject InviteButtonPlacer;
        public GameObject ConnectButtonPlacer;
        public GameObject ConnectButtonPlacerPvp;
        public UILabel HeaderLabel;
        public UILabel SocialHeaderLabel;
        public Action onUpdate;//внутр коллбек
        public Action onDestroy;

        private void Update()
        {
            if (onUpdate != null) onUpdate();
        }

        private void OnDestroy()
        {
            // Stops the coroutines running on this component before notifying the view, which
            // stops the ones it started elsewhere.
            StopAllCoroutines();
            if (onDestroy != null) onDestroy();
        }
        #endregion

    }
}
