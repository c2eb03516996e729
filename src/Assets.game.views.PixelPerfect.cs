/*
 * Runs on start, in the editor too, making any UISprite on this object pixel perfect.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PixelPerfect : MonoBehaviour
{
	void Start ()
	{
        MakePixelPerfect();
    }

	void MakePixelPerfect(){
		UISprite uiSprite = gameObject.GetComponent<UISprite>();
		if(uiSprite != null){
            uiSprite.MakePixelPerfect();
        }
	}
}
