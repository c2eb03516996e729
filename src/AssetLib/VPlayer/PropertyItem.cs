/*
 * Represents one selectable row of the preset editor, with a name, a weight input and an element
 * list. Whether the Border object is shown is the selection state, and clicking the row toggles
 * it.
 */
using UnityEngine;

namespace Assets.AssetLib.VPlayer
{
    public class PropertyItem : MonoBehaviour
    {
        public UILabel NameLabel;
        public UILabel WeightLabel;
        public UILabel ParamLabel;
        public UIInput PropertyValue;
        public UIPopupList ParamList;

        public GameObject Border;

        public VpContent.PropertyView PropertyView { get; set; }
        /// <summary>
        /// Selection is stored only in Border.activeSelf, so hiding Border also deselects the row.
        /// </summary>
        public bool Active
        {
            get { return Border.activeSelf; }
            set { Border.SetActive(value); }
        }
        public bool IsSimple;

        public void Awake()
        {
            Active = false;
            UIEventListener.Get(gameObject).onClickCustom += go => Active = !Active;
        }

        /// <summary>
        /// Marks the row as having no element list: the list is hidden, ParamLabel is disabled, and
        /// the name label is made 80 high and moved down 25 units.
        /// </summary>
        public void SetSimple()
        {
            IsSimple = true;
            ParamLabel.enabled = false;
            ParamList.gameObject.SetActive(false);
            NameLabel.height = 80;
            NameLabel.transform.localPosition += new Vector3(0, -25);
        }
    }
}
