/*
 * Callback type for drawing scene objects with a supplied reflection matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CloudDemo
{
    public delegate void RenderObjects(Matrix reflectionMatrix);
}
