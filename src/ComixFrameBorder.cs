/*
 * Lays out a rectangular frame of eight sprites around a centered area of SizeX by SizeY in local
 * units. UpdateBorder stores the size and places each side just outside its edge, offset by half
 * its sprite's height, then stretches the side along that edge. The corners are only moved, never
 * scaled, and each is offset by half its sprite size on both axes.
 */
using UnityEngine;

public class ComixFrameBorder : MonoBehaviour
{
    public SpriteRenderer CornerUL;
    public SpriteRenderer CornerUR;
    public SpriteRenderer CornerDL;
    public SpriteRenderer CornerDR;
    public SpriteRenderer SideUp;
    public SpriteRenderer SideDown;
    public SpriteRenderer SideLeft;
    public SpriteRenderer SideRight;

    public float SizeX;
    public float SizeY;

    /// <summary>
    /// The length of a side comes from scaling the sprite's own width to match the edge. With SizeX
    /// 10 and a top sprite 2 units wide (extents.x 1), scale x is 10 / 2 = 5.
    /// </summary>
    public void UpdateBorder(float sizeX, float sizeY)
    {
        SizeX = sizeX;
        SizeY = sizeY;

        SideUp.gameObject.transform.localPosition = new Vector3(0,
            SizeY/2 + SideUp.sprite.bounds.extents.y,
            0);
        SideUp.gameObject.transform.localScale = new Vector3(
            SizeX/(SideUp.sprite.bounds.extents.x*2),
            1,
            1);

        SideDown.gameObject.transform.localPosition = new Vector3(0,
            -SizeY/2 - SideUp.sprite.bounds.extents.y,
            0);
        SideDown.gameObject.transform.localScale = new Vector3(
            SizeX/(SideDown.sprite.bounds.extents.x*2),
            1,
            1);

        // The left and right sides use the same formula as the top and bottom with the axes
        // swapped. The sprite's height (extents.y) sets the outward offset on x, and its width is
        // stretched to SizeY.
        SideLeft.gameObject.transform.localPosition = new Vector3(
            -SizeX/2 - SideLeft.sprite.bounds.extents.y,
            0,
            0);
        SideLeft.gameObject.transform.localScale = new Vector3(
            SizeY/(SideLeft.sprite.bounds.extents.x*2),
            1,
            1);

        SideRight.gameObject.transform.localPosition = new Vector3(
            SizeX/2 + SideRight.sprite.bounds.extents.y,
            0,
            0);
        SideRight.gameObject.transform.localScale = new Vector3(
            SizeY/(SideRight.sprite.bounds.extents.x*2),
            1,
            1);

        // Corners sit diagonally outside the corners of the area. With SizeX 10, SizeY 6 and a 1×1
        // corner sprite, the upper-left corner lands at (-5.5, 3.5).
        CornerUL.gameObject.transform.localPosition = new Vector3(
            -SizeX/2 - CornerUL.sprite.bounds.extents.x,
            SizeY/2 + CornerUL.sprite.bounds.extents.y,
            0);

        CornerUR.gameObject.transform.localPosition = new Vector3(
            SizeX/2 + CornerUR.sprite.bounds.extents.x,
            SizeY/2 + CornerUR.sprite.bounds.extents.y,
            0);

        CornerDL.gameObject.transform.localPosition = new Vector3(
            -SizeX/2 - CornerDL.sprite.bounds.extents.x,
            -SizeY/2 - CornerDL.sprite.bounds.extents.y,
            0);

        CornerDR.gameObject.transform.localPosition = new Vector3(
            SizeX/2 + CornerDR.sprite.bounds.extents.x,
            -SizeY/2 - CornerDR.sprite.bounds.extents.y,
            0);
    }
}
