/*
 * Swaps the sprite's renderer between its original shared material and a material built from
 * BlinkShader, according to EnableNewMaterial each frame. While the blink material is active,
 * Amount and ColorValue are copied into its _Amount and _Color properties every frame.
 */
using UnityEngine;

public class BlinkMaterialController : MonoBehaviour
{
    public Shader BlinkShader;
    public bool EnableNewMaterial;
    public Color ColorValue;
    public float Amount;

    SpriteRenderer _renderer;
    Shader _prevShader;
    Material _changeMaterial;
    Material _oldMaterial;
    Material _blinkMaterial;

    void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _oldMaterial = _renderer.sharedMaterial;
        // The blink material is created once, so BlinkShader must be assigned before Awake runs.
        _blinkMaterial = new Material(BlinkShader);
    }

    void Update()
    {
        if (_renderer == null) return;
        if (EnableNewMaterial)
        {
            if (_renderer.sharedMaterial != _blinkMaterial)
            {
                _renderer.material = _blinkMaterial;
            }
            _blinkMaterial.SetFloat("_Amount", Amount);
            _blinkMaterial.SetColor("_Color", ColorValue);
        }
        else if (_renderer.sharedMaterial != _oldMaterial)
        {
            _renderer.material = _oldMaterial;
        }
    }
}
