/*
 * Shows one or two text lines, then after a delay fades both to transparent by lowering their
 * alpha a fixed step each frame. Init sets the texts and starts the fade coroutine, so it must run
 * after the label fields are assigned.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class RequirementText : MonoBehaviour
{
    public TextMesh TextLabel;
    public TextMesh TextLabelAdditional;
    public float WaitForHideText;
    public float SpeedHide;

    public void Init(string text, string additionalText = null)
    {
        if (this.TextLabel != null)
        {
            this.TextLabel.text = text;
        }

        if (TextLabelAdditional != null)
        {
            TextLabelAdditional.text = additionalText;
        }

        StartCoroutine(HideText());
    }

    public void DestroyObject()
    {
        GameObject.Destroy(gameObject);
    }

    private IEnumerator HideText()
    {
        // The text stays fully visible for WaitForHideText seconds before fading starts.
        yield return new WaitForSeconds(WaitForHideText);

        var changeColor = 1F;
        while (changeColor >= 0)
        {
            if (changeColor > 1)
            {
                changeColor = 1;
            }

            if (changeColor < 0)
            {
                changeColor = 0;
            }

            if (TextLabel != null)
            {
                TextLabel.color = new Color(TextLabel.color.r, TextLabel.color.g, TextLabel.color.b, changeColor);
            }

            if (TextLabelAdditional != null)
            {
                TextLabelAdditional.color = new Color(TextLabelAdditional.color.r, TextLabelAdditional.color.g, TextLabelAdditional.color.b, changeColor);
            }

            yield return new WaitForEndOfFrame();
            // Alpha drops by SpeedHide per frame, not per second: with 0.25 the frames show 1,
            // 0.75, 0.5, 0.25 and 0, then -0.25 ends the loop.
            changeColor -= SpeedHide;
        }
    }
}
