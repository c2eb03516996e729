/*
 * Drives a directional blur on the sprite's shader every frame, in edit mode as well as play mode.
 * Values go through a MaterialPropertyBlock, so the shared material asset itself is not modified.
 * Awake looks up the shader property IDs once, and each Update writes the scaled blur size and the
 * normalized direction.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class BluredSprite:MonoBehaviour
{
    public float strength = 2 ;
    public Vector2 direction = new Vector2(0f, 1f);
    private SpriteRenderer _renderer;     
    int _blurSizeProperty;
    int _directionXProperty;
    int _directionYPorpertty;
    
    private void Awake()
    {
        _blurSizeProperty = Shader.PropertyToID("_BlurSize");
        _directionXProperty = Shader.PropertyToID("_DirectionX");
        _directionYPorpertty = Shader.PropertyToID("_DirectionY");

        _renderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        Updatematerial();
    }

    private void Updatematerial()
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        // Strength is divided by the sprite's width in world units, e.g. strength 2 on a sprite 4
        // units wide gives 0.5.
        var strengthScaled = strength / _renderer.sprite.bounds.size.x;

        _renderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(_blurSizeProperty, strengthScaled);
        propertyBlock.SetFloat(_directionXProperty, direction.normalized.x);
        propertyBlock.SetFloat(_directionYPorpertty, direction.normalized.y);
        _renderer.SetPropertyBlock(propertyBlock);
    }
}
