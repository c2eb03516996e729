/*
 * Edits a strategy, a list of weighted properties, through two NGUI grids. Init destroys any
 * earlier rows, fills PresetGrid with the strategy's properties and ParamsGrid with the available
 * property views, and subscribes the two buttons. Rows are selected by clicking
 * (PropertyItem.Active). OnGetClick moves selected palette rows into the preset, cloning
 * non-simple ones so the original stays offered, and OnRemoveClick sends selected rows back,
 * destroying the clones. GetStrategy reads the preset rows into a new VpStrategy, and grid layout
 * is deferred one fixed update through RepositionGrids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.AssetLib.VPlayer.VpContent;
using Assets.game.modelsView.pve_maps.zones.battles;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.AssetLib.VPlayer
{
    public class PresetEditor : MonoBehaviour
    {
        public GameObject PropertyItemPref;
        public UIInput StrategyId;
        public UIGrid PresetGrid;
        public UIGrid ParamsGrid;
        public GameObject GetPropertyButton;
        public GameObject RemovePropertyButton;

        private VpStrategy _strategy;
        private VpPropertiesView _properties;
        /// <summary>
        /// When true, Init skips the strategy's existing properties; GetStrategy reports the flag,
        /// and OnSaved clears it.
        /// </summary>
        private bool _isNew;
        private BattleView _viewModel;

        /// <summary>
        /// Mirrors the rows parented under PresetGrid; _paramsItems does the same for ParamsGrid.
        /// </summary>
        private readonly List<PropertyItem> _presetItems = new List<PropertyItem>();
        private readonly List<PropertyItem> _paramsItems = new List<PropertyItem>();

        public void Init(BattleView viewModel, VpPropertiesView properties,
            string strategyId, VpStrategy strategy, bool isNew = false)
        {
            _viewModel = viewModel;
            _properties = properties;
            _strategy = strategy;
            _isNew = isNew;
            StrategyId.value = strategyId;

            // Init may be called again on the same editor: ResetParams first unsubscribes the
            // buttons and destroys old rows, so handlers are not doubled and rows are not
            // duplicated.
            ResetParams();

            if (!_isNew)
            {
                foreach (VpProperty property in _strategy)
                {
                    PropertyItem presetItem = AddPropertyItem(
                        PresetGrid.gameObject, PropertyItemPref, property, _properties.Properties[property.Id]);
                    _presetItems.Add(presetItem);
                }
            }

            foreach (var kv in _properties.Properties)
            {
                PropertyView view = kv.Value;
                // A property whose view IsSingle and that the strategy already holds is not
                // offered again; every other view stays in the palette even when already used.
                if (!isNew && strategy.ContainsProperty(kv.Key) && view.IsSingle)
                {
                    continue;
                }
                PropertyItem paramItem = AddPropertyItem(
                    ParamsGrid.gameObject, PropertyItemPref, null, view);
                _paramsItems.Add(paramItem);
            }

            UIEventListener.Get(GetPropertyButton).onClickCustom += OnGetClick;
            UIEventListener.Get(RemovePropertyButton).onClickCustom += OnRemoveClick;

            StartCoroutine(RepositionGrids());
        }

        /// <summary>
        /// A null property makes a palette row, which shows the view's default weight and has its
        /// input collider off; a preset row shows the property's own weight and is editable. NGUI
        /// routes input through colliders, so a disabled BoxCollider makes the field unclickable.
        /// </summary>
        private PropertyItem AddPropertyItem(GameObject parent,
            GameObject prefab, VpProperty property, PropertyView propertyView)
        {
            PropertyItem item = NGUITools.AddChild(parent, prefab).GetComponent<PropertyItem>();

            item.PropertyView = propertyView;
            item.NameLabel.text = propertyView.Name;
            item.PropertyValue.value = property == null ? propertyView.DefaultWeight.ToString() : property.Weight.ToString();

            item.PropertyValue.GetComponent<BoxCollider>().enabled = (property != null);

            if (!propertyView.HasElementsList)
            {
                item.SetSimple();
            }
            else
            {
                // A preset row preselects its "element" param; a palette row keeps whatever the
                // popup list shows after filling.
                FielParamList(item.ParamList);
                if (property != null)
                {
                    item.ParamList.value = property.GetParam<string>("element");
                }

                item.ParamList.GetComponent<BoxCollider>().enabled = (property != null);
            }
            return item;
        }

        /// <summary>
        /// Puts "pile_of_ashes" first, then each distinct non-empty Element of the view model's map
        /// cells in enumeration order. Cells with elements "a", "b", "a" and "" give pile_of_ashes,
        /// a, b; with no view model only the first entry remains.
        /// </summary>
        private void FielParamList(UIPopupList paramList)
        {
            paramList.Clear();
            paramList.AddItem("pile_of_ashes");

            if (_viewModel != null)
            {
                var elements = new List<string>();
                foreach (var kv in _viewModel.MapCells)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Element) && !elements.Contains(kv.Value.Element))
                    {
                        elements.Add(kv.Value.Element);
                        paramList.AddItem(kv.Value.Element);
                    }
                }
            }
        }

        public void OnSaved()
        {
            _isNew = false;
        }

        private IEnumerator RepositionGrids()
        {
            yield return new WaitForFixedUpdate();
            PresetGrid.Reposition();
            ParamsGrid.Reposition();
        }

        /// <summary>
        /// For each selected palette row: a simple row moves itself into the preset, while a
        /// non-simple row is cloned from its own GameObject and the clone moves. Colliders are then
        /// enabled so the preset row can be edited.
        /// </summary>
        public void OnGetClick(GameObject go)
        {
            foreach (PropertyItem item in _paramsItems)
            {
                if (!item.Active)
                {
                    continue;
                }
                item.Active = false;

                PropertyItem presetItem = item;
                if (!item.IsSimple)
                {
                    // item.Active was cleared just above, so the clone starts unselected; it is
                    // parented under ParamsGrid first and moved by PresetGrid.AddChild below.
                    presetItem = AddPropertyItem(ParamsGrid.gameObject, item.gameObject, null, item.PropertyView);
                }

                PresetGrid.AddChild(presetItem.transform);
                _presetItems.Add(presetItem);

                presetItem.PropertyValue.GetComponent<BoxCollider>().enabled = true;
                if (item.PropertyView != null && item.PropertyView.HasElementsList)
                {
                    presetItem.ParamList.GetComponent<BoxCollider>().enabled = true;
                }

                // Turning the object off and on again re-runs OnDisable and OnEnable on its
                // components after the reparenting.
                presetItem.gameObject.SetActive(false);
                presetItem.gameObject.SetActive(true);

            }
            // Runs after the first loop because removing from _paramsItems inside its own foreach
            // would throw InvalidOperationException; this pass also deselects every preset row.
            foreach (PropertyItem item in _presetItems)
            {
                item.Active = false;
                if (_paramsItems.Contains(item) && item.IsSimple)
                {
                    _paramsItems.Remove(item);
                }
            }

            StartCoroutine(RepositionGrids());
        }

        /// <summary>
        /// Unselected preset rows are kept. Selected non-simple rows are destroyed, since their
        /// palette original still exists, and selected simple rows go back to the palette with
        /// their colliders off.
        /// </summary>
        public void OnRemoveClick(GameObject go)
        {
            var remains = new List<PropertyItem>();
            foreach (PropertyItem item in _presetItems)
            {
                if (!item.Active)
                {
                    remains.Add(item);
                    continue;
                }
                if (!item.IsSimple)
                {
                    Destroy(item.gameObject);
                    continue;
                }
                item.Active = false;

                _paramsItems.Add(item);
                ParamsGrid.AddChild(item.transform);

                item.PropertyValue.GetComponent<BoxCollider>().enabled = false;
                if (item.PropertyView != null && item.PropertyView.HasElementsList)
                {
                    item.ParamList.GetComponent<BoxCollider>().enabled = false;
                }

                item.gameObject.SetActive(false);
                item.gameObject.SetActive(true);
            }

            // The list is rebuilt from remains instead of being edited while it is enumerated
            // above.
            _presetItems.Clear();
            _presetItems.AddRange(remains);

            // Deselects every palette row, including the simple rows just moved back.
            foreach (PropertyItem item in _paramsItems)
            {
                item.Active = false;
                if (_presetItems.Contains(item) && !item.IsSimple)
                {
                    _presetItems.Remove(item);
                }
            }

            StartCoroutine(RepositionGrids());
        }

        /// <summary>
        /// Builds a new strategy from the preset rows in their current order. A weight that is not
        /// numeric, for example "12a", takes the property's default weight.
        /// </summary>
        public VpStrategy GetStrategy(out string id, out bool isNew)
        {
            var strategy = new VpStrategy(null);
            foreach (PropertyItem item in _presetItems)
            {
                var property = new VpProperty(null) {Id = item.PropertyView.Id};
                int weight;
                property.Weight = int.TryParse(item.PropertyValue.value, out weight) ? weight : item.PropertyView.DefaultWeight;

                // SetSimple disables ParamLabel, so only rows with an element list write an
                // "element" param.
                if (item.ParamLabel.enabled)
                {
                    property.Params.Add("element", item.ParamList.value);
                }

                strategy.Add(property);
            }

            isNew = _isNew;
            id = StrategyId.value;
            return strategy;
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for C# events, so the first Init call
        /// is unaffected; the lists are cleared at once even though Unity destroys the objects
        /// later in the frame.
        /// </summary>
        private void ResetParams()
        {
            UIEventListener.Get(GetPropertyButton).onClickCustom -= OnGetClick;
            UIEventListener.Get(RemovePropertyButton).onClickCustom -= OnRemoveClick;

            foreach (PropertyItem presetItem in _presetItems)
            {
                Destroy(presetItem.gameObject);
            }
            _presetItems.Clear();
            foreach (PropertyItem paramItem in _paramsItems)
            {
                Destroy(paramItem.gameObject);
            }
            _paramsItems.Clear();
        }

        public void OnDestroy()
        {
            // Stops any pending RepositionGrids so it does not touch the grids after the editor is
            // gone.
            StopAllCoroutines();
        }
    }
}
