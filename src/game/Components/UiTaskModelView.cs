/*
 * Shows one match-3 task in the task panel: its icon or score marker, a progress label and a
 * completion animation. Init copies the task's amount and target, draws the initial state and
 * subscribes to the FieldView's TaskChanged and OnFinishAnimation events and to orientation
 * changes; OnDestroy unsubscribes. Progress arrives through OnIncrement, which updates the label
 * until the target is reached and then plays the completion animation once.
 */
using UnityEngine;

using Assets.game.stateManager;
using Assets.game.models;
using Assets.game.models.tasks;
using Assets.game.views.Field;
using Assets.framework.models;


using Assets.game.views.Field.AnimationViews.EffectsAnimation;


using Assets.game.modelsView.match3.elements;
using Assets.game.views.Builder.Buildings;

using Assets.game.modelsView.content;


namespace Assets.game.Components
{
    public class UiTaskModelView : MonoBehaviour
    {
		public GameObject Root;
		public GameObject PlacerWidget;
        public GameObject FxGlowPlacer;
		public UILabel AmountLabel;
		public UISprite StartScore;
        public UISprite BackgroundSprite;
        public UISprite IconAccept;

		/// <summary>
		/// Set once the completion animation has played; after that, further increments neither
		/// update the label nor replay the animation.
		/// </summary>
		TaskModel _taskModel;
		bool _isCompleted = false;

		int _amount;
        int _value;

        FieldView _fieldView;

        StateManager _stateManager;

        public virtual void Init(StateManager stateManager, TaskModel model, FieldView fieldView)
		{
            _stateManager = stateManager;
			_taskModel = model;
            _fieldView = fieldView;

			_amount = _taskModel.Amount;
            _value = _taskModel.Value;

            UpdateLabel(_amount, _value);

            OnOrientationChange();

            if (IconAccept != null)
            {
                IconAccept.enabled = false;
            }

			// Score tasks show the score marker instead of an icon; every other view id gets an
			// element icon through SetIcon.
			if (_taskModel.ViewId == "score")
			{
				if (StartScore != null)
					StartScore.enabled = true;
			}
			else
			{
				if (StartScore != null)
					StartScore.enabled = false;

				SetIcon();
			}

            AttachEvents();
		}

        private void OnOrientationChange()
        {
            // Only mobile recolours the panel: landscape uses the default task colour, portrait
            // the alternate one.
            if (ScreenInfo.IsMobile)
            {
                BackgroundSprite.color = ScreenInfo.IsHorizontal ? _fieldView.BackgroundView.PanelTaskColorDefault : _fieldView.BackgroundView.PanelTaskColor;
            }
        }

        public void ShowGlow()
        {
            AnimatorAnimationView av = _stateManager.Display.AddChild(FxGlowPlacer, "fx_tasks_glow", false).GetComponent<AnimatorAnimationView>();
            av.Init(_stateManager, null);
            av.Play();
        }

		void UpdateLabel(int curAmount, int maxAmount)
		{
			// The parameters are not read; the text comes from the fields. Infects tasks show what
			// remains, e.g. value 10 and amount 3 gives "7"; other tasks show "3/10".
			if(_taskModel.ViewId == "score")
			{
                AmountLabel.text = string.Format("{0}/{1}", GameHelper.GetDigitString(_amount), GameHelper.GetDigitString(_value));
			}else if (_taskModel.ViewId == "infects")
			{
                AmountLabel.text = GameHelper.GetDigitString(_value - _amount);
			}else{
				AmountLabel.text = string.Format("{0}/{1}", GameHelper.GetDigitString(_amount), GameHelper.GetDigitString(_value));
			}
		}

		void OnIncrement(string id, int count)
        {
            // The event fires for every task on the field, so increments for other ids are
            // ignored.
            if (_taskModel.Id != id)
                return;

			_amount += count;

                // Example: target 10, amount 8 and an increment of 3 give 11, which reaches the
                // target and takes the completion branch.
                if (_amount < _value)
                {
                    UpdateLabel(_amount, _value);
				}
				else
				{
                    if (!_isCompleted)
                    {
                        UpdateLabel(_amount, _value);

                        string task_complited_animation;

						if (ScreenInfo.IsMobile)
						{
							if (_taskModel.ViewId == "score")
							{
                                task_complited_animation = "UITasksItem_Points_Completed_Mobile";
							}
							else
							{
                                task_complited_animation = "UITasksItem_Buildings_Completed_Mobile";
							}
						}
						else
						{
							if (_taskModel.ViewId == "score")
							{
                                task_complited_animation = "UITasksItem_Points_Completed";
							}
							else
							{
                                task_complited_animation = "UITasksItem_Buildings_Completed";
							}
						}


                        // The clip is chosen by platform and by whether this is a score task; it
                        // must exist on this object's Animation component.
                        GetComponent<Animation>().Play(task_complited_animation);
                        _isCompleted = true;
                    }
				}
		}

        void AttachEvents()
        {
            ScreenInfo.OnOrientationChange += OnOrientationChange;

            _fieldView.TaskChanged += OnIncrement;
            _fieldView.OnFinishAnimation += OnFinishAnimation;
        }

        void DetachEvents()
        {
            ScreenInfo.OnOrientationChange -= OnOrientationChange;

            _fieldView.TaskChanged -= OnIncrement;
            _fieldView.OnFinishAnimation -= OnFinishAnimation;
        }

        void OnFinishAnimation()
        {
            // Re-reads the target from the model and redraws the label, keeping the current
            // amount.
            _value = _taskModel.Value;
            UpdateLabel(_amount, _value);
        }

		protected void SetIcon()
		{
            string iconName = "element_" + _taskModel.GetSpriteKey();

            // The element description is looked up before the content check, so the sprite key
            // must exist in ElementsView.
            ElementMatch3View elementMatch3View = _stateManager.Views.Match3View.ElementsView[_taskModel.GetSpriteKey()];

            if (_stateManager.Views.ContentsView.Exist(iconName))
            {
				GameObject iconGo = _stateManager.Display.AddChild(PlacerWidget, iconName);

				UiBuildingView uiBuildingView = iconGo.GetComponent<UiBuildingView>();

                if (uiBuildingView != null)
                {
					// SpecialDestroy is called on any UiBuildingView or ElementView that the
					// instantiated prefab carries.
					uiBuildingView.SpecialDestroy();
                }

				ElementView elementView = iconGo.GetComponent<ElementView>();

				if (elementView != null)
				{
					elementView.SpecialDestroy();
				}

                Renderer[] allRenderers = iconGo.GetComponentsInChildren<Renderer>(true);

                foreach (Renderer mr in allRenderers)
                {
                    // Renderers move to the Default sorting layer and rise by 5 in order, so they
                    // draw above renderers on that layer with lower order.
                    mr.sortingLayerName = "Default";
                    mr.sortingOrder += 5;
                }

                iconGo.transform.localScale = new Vector3(elementMatch3View.MinTaskScale, elementMatch3View.MinTaskScale, 1.0f);

				if (elementMatch3View.IsBoss)
                {
					// Boss icons are shifted back by their scaled centre: scale 0.5 with a centre
					// of 40 by 60 gives a position of (-20, -30).
					iconGo.transform.localPosition = new Vector3(-elementMatch3View.MinTaskScale * elementMatch3View.CenterWidth,
						- elementMatch3View.MinTaskScale * elementMatch3View.CenterHeight);
                }
			}
		}

		void OnDestroy()
		{
            DetachEvents();
			_taskModel = null;
		}
    }
}
