/*
 * Swaps a sprite between the material it started with and a desaturation material built from
 * DesaturationShader, following EnableNewMaterial each frame. While the desaturation material is
 * on, Desaturation is fed into its _DesaturateIntensity property. Awake must run first, because it
 * captures the starting material and builds the new one.
 */
using UnityEngine;

public class DesaturationMaterialController : MonoBehaviour
{
    public Shader DesaturationShader;
    public bool EnableNewMaterial;

    public float Desaturation;

    private SpriteRenderer _renderer;
    private Shader _prevShader;
    private Material _changeMaterial;

    private Material _oldMaterial;

    private Material _blinkMaterial;

    void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();

        _oldMaterial = _renderer.sharedMaterial;

        _blinkMaterial = new Material(DesaturationShader);
    }

    void Update()
    {
        if (_renderer == null)
        {
            return;
        }

        if (EnableNewMaterial)
        {
            // Checking sharedMaterial first means the assignment happens only on the frame the
            // flag flips, not on every frame.
            if (_renderer.sharedMaterial != _blinkMaterial)
            {
                _renderer.material = _blinkMaterial;
            }

            _blinkMaterial.SetFloat("_DesaturateIntensity", Desaturation);
        }
        else
        {
            if (_renderer.sharedMaterial != _oldMaterial)
            {
                _renderer.material = _oldMaterial;
            }
        }
    }
}
