/*
 * Turns a particle system's live particles into textured, tinted quads and draws them in one batch
 * call. For each particle it picks a sheet frame from the particle's Frame value and turns the
 * frame rectangle into texture coordinates. It clamps the particle color times the tint into
 * bytes, then rotates a size-scaled quad around the particle's position. The vertex array is
 * reused across calls and only ever grows.
 */
using Evtero.Graphics;
using System;

namespace Evtero.Particles
{
    public class ParticleRenderer
    {
        private VertexPosition2DColorTexture[] _vertices;

        public ParticleRenderer()
        {
            // Room for 200 particles at four vertices each before the first resize.
            _vertices = new VertexPosition2DColorTexture[800];
        }

        public bool Render(Vector2D position, ColorF color, IParticleSystem particleSystem,
            SpriteFrameSheet frameSheet, ISpriteBatchDrawer spriteBatch)
        {
            bool result = false;

            if (frameSheet != null && particleSystem != null)
            {
                Particle[] particles = particleSystem.GetParticles();

                // Sized from the pool capacity rather than the live count, so one resize covers
                // the system at any fill level.
                if (_vertices.Length < particles.Length*4)
                {
                    _vertices = new VertexPosition2DColorTexture[particles.Length*4];
                }

                #region Variables

                Color colorTemp = Color.White;

                Texture2D texture = frameSheet.texture;

                float inverseTextureWidth = texture._inverseWidth;
                float inverseTextureHeight = texture._inverseHeight;

                int particleCount = particleSystem.ParticleCount;

                int frameCount = frameSheet.frameCount;
                double inverseFrameCount = frameSheet.inverseFrameCount;

                #endregion

                // Only live particles become vertices. The draw count of particleCount*4 makes the
                // rest of the buffer irrelevant.
                for (int i = 0; i < particleCount; i++)
                {
                    Particle particle = particles[i];

                    // Frame is truncated toward zero and wrapped into the sheet: (int)(-1.3) is
                    // -1. If the remainder comes back negative, adding frameCount maps -1 to 7 on
                    // an 8-frame sheet.
                    int frameIndex = MathHelper.Mod((int) particle.Frame, frameCount, inverseFrameCount);

                    if (frameIndex < 0)
                    {
                        frameIndex += frameCount;
                    }

                    SpriteFrame frame = frameSheet.frameArray[frameIndex];

                    Rectangle rectangle = frame.sourceRectangle;

                    // Pixel edges become 0..1 texture coordinates. If the inverse width is 1/128,
                    // a 16-wide frame at X 32 spans 0.25 to 0.375.
                    float left = rectangle.X*inverseTextureWidth;
                    float top = rectangle.Y*inverseTextureHeight;
                    float right = (rectangle.X + rectangle.Width)*inverseTextureWidth;
                    float bottom = (rectangle.Y + rectangle.Height)*inverseTextureHeight;

                    #region Colors Preparation

                    // The particle's color is modulated by the passed tint, channel by channel.
                    float r = particle.Color.R*color.R;
                    float g = particle.Color.G*color.G;
                    float b = particle.Color.B*color.B;
                    float a = particle.Color.A*color.A;

                    // Each channel is clamped to 0..1 and scaled to a byte: 0.4 becomes 102, 1.2
                    // becomes 255 and -0.1 becomes 0.
                    if (r < 0)
                    {
                        r = 0;
                    }
                    else if (r <= 1)
                    {
                        r *= 255;
                    }
                    else
                    {
                        r = 255;
                    }

                    if (g < 0)
                    {
                        g = 0;
                    }
                    else if (g <= 1)
                    {
                        g *= 255;
                    }
                    else
                    {
                        g = 255;
                    }

                    if (b < 0)
                    {
                        b = 0;
                    }
                    else if (b <= 1)
                    {
                        b *= 255;
                    }
                    else
                    {
                        b = 255;
                    }

                    if (a < 0)
                    {
                        a = 0;
                    }
                    else if (a <= 1)
                    {
                        a *= 255;
                    }
                    else
                    {
                        a = 255;
                    }

                    colorTemp.ARGB = Color.PackColor((byte) r, (byte) g, (byte) b, (byte) a);

                    #endregion

                    // These factors convert frame pixels to particle units. If inverseWidth is
                    // 1/16 and Size is 32, each frame pixel spans 2 units.
                    float widthMod = particle.Size*frame.inverseWidth;
                    float heightMod = particle.Size*frame.inverseHeight;

                    float temp = particle.Size*0.5f;

                    // Corners are measured from the particle centre: the quad starts half a Size
                    // back on each axis and is shifted by the scaled frame offset. With the
                    // numbers above and no offset, left is -16 and right is 16.
                    float localLeft = -temp + frame.offset.X*widthMod;
                    float localTop = -temp + frame.offset.Y*heightMod;
                    float localRight = -temp + rectangle.Width*widthMod + frame.offset.X*widthMod;
                    float localBottom = -temp + rectangle.Height*heightMod + frame.offset.Y*heightMod;

                    // Particle positions are relative to their emit point, so the render position,
                    // emit position and particle position are summed.
                    float x = position.X + particle.EmitPosition.X + particle.Position.X;
                    float y = position.Y + particle.EmitPosition.Y + particle.Position.Y;

                    // Rotate is stored in degrees.
                    float angle = MathHelper.ToRadians(particle.Rotate);
                    float aCos = (float) Math.Cos(angle);
                    float aSin = (float) Math.Sin(angle);

                    int iPos = i*4;
                    // Each corner is rotated with the standard 2D rotation. The four are written
                    // as left/bottom, left/top, right/top, right/bottom, each with the matching
                    // texture corner.
                    _vertices[iPos].Position.X = x + (aCos*localLeft + -aSin*localBottom);
                    _vertices[iPos].Position.Y = y + (aSin*localLeft + aCos*localBottom);
                    _vertices[iPos].TextureCoordinates.X = left;
                    _vertices[iPos].TextureCoordinates.Y = bottom;
                    _vertices[iPos].Color = colorTemp;

                    _vertices[iPos + 1].Position.X = x + (aCos*localLeft + -aSin*localTop);
                    _vertices[iPos + 1].Position.Y = y + (aSin*localLeft + aCos*localTop);
                    _vertices[iPos + 1].TextureCoordinates.X = left;
                    _vertices[iPos + 1].TextureCoordinates.Y = top;
                    _vertices[iPos + 1].Color = colorTemp;


                    _vertices[iPos + 2].Position.X = x + (aCos*localRight + -aSin*localTop);
                    _vertices[iPos + 2].Position.Y = y + (aSin*localRight + aCos*localTop);
                    _vertices[iPos + 2].TextureCoordinates.X = right;
                    _vertices[iPos + 2].TextureCoordinates.Y = top;
                    _vertices[iPos + 2].Color = colorTemp;


                    _vertices[iPos + 3].Position.X = x + (aCos*localRight + -aSin*localBottom);
                    _vertices[iPos + 3].Position.Y = y + (aSin*localRight + aCos*localBottom);
                    _vertices[iPos + 3].TextureCoordinates.X = right;
                    _vertices[iPos + 3].TextureCoordinates.Y = bottom;
                    _vertices[iPos + 3].Color = colorTemp;
                }

                // Returns whatever the batch reports; the result is false when the sheet or the
                // system is missing.
                result = spriteBatch.Draw(texture, _vertices, particleCount*4);
            }

            return result;
        }
    }
}
