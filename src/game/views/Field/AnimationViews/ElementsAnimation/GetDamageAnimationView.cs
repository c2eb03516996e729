/*
 * Shows a floating damage number over a cell. Init reads the required cell_id and a set of
 * optional parameters: text, extra text, font size, field view, an icon sprite, and a particle
 * sprite that spawns a pooled "fx_collected_resources" child. It also prepares a disabled scale
 * tween on Text. SetDamage adds each hit to running totals, rewrites the label and turns it red on
 * any nonzero crit. Once Animate has played its clip and waited 0.3 s, each call to SetDamage also
 * pulses the text.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.modelsView.content;
    using Assets.game.stateManager;
    using Assets.game.views.Field.AnimationViews.InteractionsAnimation;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class GetDamageAnimationView : AnimationView
    {
        public UILabel Text;
        public UILabel AdditionalText;
        public UISprite Sprite;
        public UITable Table;
        public int CellId;

        /// <summary>
        /// Stays false until the 0.3-second wait in Animate ends; until then SetDamage only updates
        /// the text.
        /// </summary>
        private bool _tweenAvalable;
        private int _damage;
        private int _crit;
        private TweenScale _tween;
        private FieldView _fieldView;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // Totals restart at zero on every Init, so a re-initialised instance does not carry
            // over old damage.
            _damage = 0;
            _crit = 0;
            if (Parameters.ContainsKey("text"))
            {
                var text = GetParam<string>("text");
                Text.text = text;
            }
            // cell_id is the only parameter read without a presence check.
            CellId = GetParam<int>("cell_id");
            if (Parameters.ContainsKey("additional_text"))
            {
                AdditionalText.text = GetParam<string>("additional_text");
            }
            if (Parameters.ContainsKey("size"))
            {
                Text.fontSize = GetParam<int>("size");
            }
            if (Parameters.ContainsKey("field_view"))
            {
                _fieldView = GetParam<FieldView>("field_view");
            }
            if (Parameters.ContainsKey("spriteName"))
            {
                var tmpSpriteName = GetParam<string>("spriteName");
                var lootContentView = stateManager.Views.ContentsView[tmpSpriteName];
                // Loads the atlas only when none is set or the name differs, which avoids a load
                // for every number shown.
                if (Sprite.atlas == null || Sprite.atlas.name != lootContentView.Atlas)
                {
                    Sprite.atlas = stateManager.Display.LoadAtlas(lootContentView);
                }
                Sprite.spriteName = lootContentView.Sprite;
                Sprite.MakePixelPerfect();
            }

            if (Parameters.ContainsKey("particleSpriteName"))
            {
                var tmpSpriteName = GetParam<string>("particleSpriteName");

                // Uses _fieldView, so the field_view parameter must come along with
                // particleSpriteName.
                var fxView = _fieldView.Pool.AddChild(gameObject, "fx_collected_resources", true, true).GetComponent<AnimationView>();
                fxView.Init(_stateManager, new Dictionary<string, object>
                {
                    {
                        "particleSpriteName", tmpSpriteName
                    }
                });
                // The handler returns the child to the match-3 UI pool when it finishes.
                fxView.OnFinished += FxView_OnFinished;
                fxView.Play();
            }

            _tween = Text.GetComponent<TweenScale>() ?? Text.gameObject.AddComponent<TweenScale>();
            _tween.from = Vector3.one;
            _tween.to = Vector3.one * 2;
            _tween.duration = 0.3f;
            // The tween lerps from scale 1 to 2 by the curve value; the curve peaks at 1 at 20%
            // and falls to 0 at the end, so the text swells to double size and shrinks back within
            // 0.3 s.
            _tween.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 8f, 8f),
                new Keyframe(0.2f, 1f, 0f, 0f),
                new Keyframe(1f, 0, -2.25f, -2.25f));
            // Disabled so the pulse does not play on creation.
            _tween.enabled = false;
            // Lays out the table's children again after the texts and sprite have changed.
            Table.Reposition();
        }

        private void FxView_OnFinished(AnimationView sender)
        {
            sender.OnFinished -= FxView_OnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject, match3Ui: true);
        }

        public void SetDamage(int damage, int crit)
        {
            // Totals add up across calls: SetDamage(10, 5) then SetDamage(7, 0) shows "-22".
            _damage += damage;
            _crit += crit;

            Text.text = "-" + (_damage + _crit);
            // Nothing here sets the colour back, so the text stays red after the first crit.
            if(crit != 0)
            {
                Text.color = Color.red;
            }
            // A pulse that is already running is not restarted; hits during a pulse only change
            // the text.
            if (_tweenAvalable && !_tween.enabled)
            {
                _tween.ResetToBeginning();
                _tween.AddOnFinished(() =>
                {
                    // One-shot callback: after each pulse the font grows by 10 and stays larger.
                    Text.fontSize += 10;
                }, true);
                _tween.PlayForward();
            }
        }

        protected override IEnumerator Animate()
        {
            if (_animation != null)
            {
                // The animation is optional; the null check allows prefabs without one.
                _animation.Play("get_damage_Global");
            }
            yield return new WaitForSeconds(0.3f);
            _tweenAvalable = true;
        }

    }
}
