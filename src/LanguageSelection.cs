using UnityEngine;

/// <summary>
/// Sample script showing how it's possible to switch the language used by the localization system.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	private UIPopupList mList;

	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
		// Fills the list in Awake so it already holds the languages when Start hooks up the change
		// handler.
		Refresh();
	}

	void Start ()
    {
        EventDelegate.Add(mList.onChange, delegate()
	    {
	        // Reads the list through UIPopupList.current, which NGUI sets while onChange runs.
	        Localization.language = UIPopupList.current.value;
	    });
	}

	/// <summary>
	/// Refresh the drop down list.
	/// </summary>

	public void Refresh ()
	{
		if (mList != null && Localization.knownLanguages != null)
		{
            // Clears the list first so repeated refreshes don't add duplicate entries.
            mList.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			mList.value = Localization.language;
		}
	}
}
