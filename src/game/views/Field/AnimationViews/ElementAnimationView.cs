/*
 * Base for animations bound to one field element. Init reads the "field_view" and "element_view"
 * parameters and takes the model from the element view, and OnDestroyed clears all three
 * references. Subclasses call base Init first and then use _fieldView, _elementView and _model.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.match3.model.elements;

namespace Assets.game.views.Field.AnimationViews
{
    public class ElementAnimationView : AnimationView
    {
        protected FieldView _fieldView;
        protected ElementView _elementView;
        protected UnityEngine.Vector3 _position;
        protected ElementBase _model;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _fieldView = GetParam<FieldView>("field_view");
            _elementView = GetParam<ElementView>("element_view");

            // Without an element view, _model stays null.
            if (_elementView != null)
            {
                _model = _elementView.Model;
            }
        }

        public override void OnDestroyed()
        {
            base.OnDestroyed();
            _model = null;
            _elementView = null;
            _fieldView = null;
        }
    }
}
