/*
 * Fills four checklist labels with localized phrases on start, then lets callers show only the
 * rows whose phrase indices are listed and tick the first three boxes by index. Show toggles each
 * label's parent object, so a row's whole group hides or appears with its label, while Check only
 * ever turns boxes on.
 */
using System.Collections.Generic;
using UnityEngine;

public class UiCitizenChecklistController : MonoBehaviour
{
    public GameObject CheckBox1;
    public GameObject CheckBox2;
    public GameObject CheckBox3;

    public TextMesh Text1;
    public TextMesh Text2;
    public TextMesh Text3;
    public TextMesh Text4;
    
    /// <summary>
    /// Each label is optional here and an unassigned one is skipped; the phrase key suffix matches
    /// the index 0 to 3 that Show uses.
    /// </summary>
    void Start()
    {
    
        if(Text1)
            Text1.text = Localization.Get("ui-citizen_checklist_phrase_0");
        if(Text2)
            Text2.text = Localization.Get("ui-citizen_checklist_phrase_1");
        if(Text3)
            Text3.text = Localization.Get("ui-citizen_checklist_phrase_2");
        if(Text4)
            Text4.text = Localization.Get("ui-citizen_checklist_phrase_3");
        
    }

    /// <summary>
    /// Rows are matched by index 0 to 3. An empty list hides all four, duplicates change nothing,
    /// and a null list throws. All four labels must be assigned.
    /// </summary>
    public void Show(List<int> phraseId)
    {
        if (!phraseId.Contains(0))
        {
            Text1.transform.parent.gameObject.SetActive(false);
        }else
        {
            Text1.transform.parent.gameObject.SetActive(true);
        }

        if (!phraseId.Contains(1))
        {
            Text2.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            Text2.transform.parent.gameObject.SetActive(true);
        }

        if (!phraseId.Contains(2))
        {
            Text3.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            Text3.transform.parent.gameObject.SetActive(true);
        }

        if (!phraseId.Contains(3))
        {
            Text4.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            Text4.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Ids outside 0 to 2 do nothing, and repeating an id is harmless.
    /// </summary>
    public void Check(int id)
    {
        if (id == 0)
        {
            CheckBox1.SetActive(true);
        }
        if (id == 1)
        {
            CheckBox2.SetActive(true);
        }
        if (id == 2)
        {
            CheckBox3.SetActive(true);
        }
    }
}
