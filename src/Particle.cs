/*
 * Plain mutable state for one pooled particle: active flag, position, rotation and tint.
 */
using Microsoft.Xna.Framework;

internal sealed class Particle
{

    public bool Active;
    public Vector2 Position;
    public float Rotation;
    public Color Tint;
    public Particle(){
    }


}
