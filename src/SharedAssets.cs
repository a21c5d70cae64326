/*
 * Keeps a fixed ring of 1500 pooled particles and draws them with one shared texture and one
 * reused draw request. Emit overwrites the next slot in ring order, and Draw fades the sixteen
 * slots that will be overwritten next before drawing every active particle on camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Drawing;

internal sealed class SharedAssets
{

    int _firstFreeParticle;

    Particle[] _particles = new Particle[1500];

    public static void LoadTexture(ContentManager content)
    {
        _texture = content.Load<Texture2D>("ellipse");
    }

    public static void UnloadTexture()
    {
        _texture = null;
    }


    //We allocate one big memory block for particles and then reuse it
    //this saves the overhead of large memory allocations and the game doesnt stutter
    // and also makes the garbage collector happy
    static Texture2D _texture;

    DrawRequest request;
    /// <summary>
    /// LoadTexture must have run first, because the source rectangle reads the static texture's
    /// width and height.
    /// </summary>
    public SharedAssets()
    {


        _firstFreeParticle = 0;
        for (int i = 0; i < 1500; i++)
        {
            _particles[i] = new Particle();
        }


        request.texture = _texture;


        request.pivot = new Vector2(0.5f, 0.5f);
        request.isPivotRelative = true;
        request.scaleRatio = new Vector2(1f, 1f);
        request.sourceRectangle = new Rectangle(0, 0, _texture.Width, _texture.Height);
        request.rotation = 0;

        request.tint = Color.White * 0.4f;
    }




    /// <summary>
    /// The position is scaled by 16 before it is stored. Slots are never freed: once emitted, a
    /// particle stays active until 1500 more emits reuse its slot.
    /// </summary>
    public void Emit(Vector2 position, float rotation)
    {
        _particles[_firstFreeParticle].Active = true;

        _particles[_firstFreeParticle].Position = position * 16;
        _particles[_firstFreeParticle].Rotation = rotation;


        _firstFreeParticle += 1;

        if (_firstFreeParticle >= 1500)
        {

            _firstFreeParticle = 0;

        }
    }




    public void Draw(float seconds)
    {
        // Starts at the oldest slot, because subtracting 1500 and adding it back yields
        // _firstFreeParticle. Example: next free slot 10 gives -1490, then 10.
        int firstrendered = _firstFreeParticle - 1500;


        if (firstrendered < 0)
        {
            firstrendered = 1500 + firstrendered;
        }


        // Those sixteen oldest slots get tints that rise in four steps of four, from 0.025 to
        // 0.15, wrapping past slot 1499 to 0.
        for (int i = 0; i < 16; i++)
        {


            if (i < 4)
            {
                _particles[firstrendered].Tint = Color.White * 0.025f;
            }
            else if (i < 8)
            {
                _particles[firstrendered].Tint = Color.White * 0.05f;
            }
            else if (i < 12)
            {
                _particles[firstrendered].Tint = Color.White * 0.1f;
            }
            else if (i < 16)
            {
                _particles[firstrendered].Tint = Color.White * 0.15f;
            }





            firstrendered += 1;
            if (firstrendered >= 1500)
            {

                firstrendered = 0;

            }
        }

        // Each visible active particle draws on layer 5 with its tint, which is then reset to 0.2
        // white for the next frame.
        for (int i = 0; i <1500; i++)
        {

            if (_particles[i].Active && GameplayScreen.SceneCamera.OnScreen(_particles[i].Position,request.sourceRectangle.Value.Width*0.5f))
            {
                request.tint=_particles[i].Tint;
                request.position =_particles[i].Position;
                request.rotation = _particles[i].Rotation;
                DrawingManager.DrawOnLayer(request, 5, DrawingBlendingType.NonPremultiplied);
                _particles[i].Tint = Color.White * 0.2f;

            }
        }



    }

}
