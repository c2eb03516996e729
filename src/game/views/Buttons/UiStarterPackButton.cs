/*
 * Shows a starter pack offer button with the offer's icon and a countdown to its end time. Init
 * subscribes to transaction use events and sets the icon. For an active offer it also reads the
 * end time from a requirement string view and starts the UpdateTime coroutine. The button destroys
 * itself when its own transaction is used or when the offer's requirement stops holding, and it
 * detaches from the event on both paths.
 */
using assets.framework.models.time;
using Assets.game.stateManager.display;
using Assets.game.modelsView.content;
using Assets.game.transactions;
using Assets.game.logger;
using UnityEngine;
using assets.framework.core.events;
using Assets.game.views.requirements.requirementStrings;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using Assets.framework.models.transactions;


namespace Assets.game.views.Buttons
{
    public class UiStarterPackButton : MonoBehaviour
    {
        public UILabel TimeLabel;
        public UISprite SpriteIcon;

        private TransactionView _transactionView;

        private Transaction _transaction;

        /// <summary>
        /// End of the offer as a Unix timestamp, or -1 when the requirement's TsEnd is
        /// long.MaxValue.
        /// </summary>
        private long _tsEnd;

        private stateManager.StateManager _stateManager;

        private string _idTransaction;

        public void Init(stateManager.StateManager stateManager, string idTransaction)
        {
            _stateManager = stateManager;
            _idTransaction = idTransaction;
            // Subscribes before the active check, so an inactive offer still listens for use
            // events and is destroyed if its transaction is used.
            _stateManager.Player.Transactions.Event.Attach(_stateManager.Player.Transactions.TransactionEvent.Use, BuyStarterPack, "UiStarterPackButton->Init");
            var transactionView = _stateManager.Views.TransactionsView[_idTransaction];
            var contentView = _stateManager.Views.ContentsView[transactionView.Offer.OfferIcon];
            SpriteIcon.atlas = _stateManager.Display.LoadAtlas(contentView);
            SpriteIcon.spriteName = contentView.Sprite;

            // An inactive offer keeps its icon, but no countdown is set up and _transactionView
            // stays null.
            if (!transactionView.Active)
                return;

            _transactionView = transactionView;
            _transaction = _stateManager.Player.Transactions[_transactionView.Id];

            var tmpRequirementStringView = (RequirementStringView)FactoryManager.Instance.Build<stateManager.StateManager, IRequirement>(
                typeof (RequirementStringView),
                _transactionView.Requirement.Id(),
                _stateManager,
                _transactionView.Requirement
            );

            // long.MaxValue from the requirement string view means the offer has no deadline,
            // which is stored as -1.
            _tsEnd = tmpRequirementStringView.TsEnd != long.MaxValue ? tmpRequirementStringView.TsEnd : -1;

            if (_tsEnd != -1)
            {
                // Remaining time is the end minus now. With _tsEnd 1000 and now 940, the label
                // shows the time string for 60.
                var tsNow = (int) TimeValue.GetUnixTime();
                var time = _tsEnd - tsNow;
                TimeLabel.text = GameHelper.GetTimeString(time);
            }

            RefreshView();
        }

        public void RefreshView()
        {
            StartCoroutine(UpdateTime());
        }

        /// <summary>
        /// Use events arrive for every transaction, and only the one matching _idTransaction
        /// removes the button.
        /// </summary>
        private void BuyStarterPack(CoreParams coreParams, IModelParams modelParams)
        {
            var transaction = coreParams.stack.GetSelf<Transaction>();
            if (_idTransaction == transaction.Id)
            {
                _stateManager.Player.Transactions.Event.Detach(_stateManager.Player.Transactions.TransactionEvent.Use, BuyStarterPack);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Waits for the end of the first frame, then updates the label each second while the
        /// requirement holds. Once the requirement fails, the button detaches from the event and
        /// destroys itself.
        /// </summary>
        private System.Collections.IEnumerator UpdateTime()
        {
            if (_tsEnd == -1)
                TimeLabel.text = string.Empty;

            yield return new WaitForEndOfFrame();

            while (_transactionView.Requirement.Check())
            {
                if (_tsEnd != -1)
                {
                    var tsNow = (int) TimeValue.GetUnixTime();
                    var time = _tsEnd - tsNow;
                    TimeLabel.text = GameHelper.GetTimeString(time);
                }
                yield return new WaitForSeconds(1);
            }

            _stateManager.Player.Transactions.Event.Detach(_stateManager.Player.Transactions.TransactionEvent.Use, BuyStarterPack);

            Destroy(gameObject);
        }

        /// <summary>
        /// Detaches again so the handler is removed whatever caused the destruction.
        /// </summary>
        private void OnDestroy()
        {
            _stateManager.Player.Transactions.Event.Detach(_stateManager.Player.Transactions.TransactionEvent.Use, BuyStarterPack);
        }

    }
}
