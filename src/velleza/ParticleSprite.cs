/*
 * Runs 2D particle effects inside a sprite: each particle system is loaded from an XML asset into
 * a chain of emitters, and each emitter keeps its own linked list of live particles.
 * UpdateBehaviours ages, moves and recolours the particles, spawns new ones, and drops finished
 * systems; Draw turns every particle into a textured quad. Float, colour and wave graphs are
 * sampled once per particle when it spawns (Setup) and then on every update against the particle's
 * normalised age (Update). Expired particles go onto one static free list that Particle.Get draws
 * from, so particle objects are recycled across all emitters.
 */
using System;
using System.Collections.Generic;
using velleza.geom;
namespace velleza
{
    public class ParticleSprite : Sprite2D
    {
        /// <summary>
        /// Serves both as a 2D point and as a (low, high) range for random picks; ParseParticleVec2
        /// fills it from "a" as (a, a) or from "a,b" as (a, b).
        /// </summary>
        public struct ParticleVec2
        {
            public float X;
            public float Y;

            public ParticleVec2(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Per-particle state of a float graph. Keys holds this particle's own key values, scaled
        /// from the graph's randomly drawn min and max, so particles from one emitter can follow
        /// curves of the same shape but different height.
        /// </summary>
        public class ParticleFloatValue
        {
            public float Value;
            public float[] Keys;
        }

        /// <summary>
        /// Shared emitter configuration: Min and Max are ranges for the curve's low and high ends,
        /// and each key pairs a normalised age (X) with a 0..1 weight (Y) between them.
        /// </summary>
        public class ParticleFloatGraph
        {
            public ParticleVec2 Min;
            public ParticleVec2 Max;
            public ParticleVec2[] Keys;

            /// <summary>
            /// Draws one low and one high value for this particle. Example: Min (0,0), Max (10,10)
            /// and keys (0,0) (0.5,1) (1,0.2) give val.Keys = 0, 10, 2.
            /// </summary>
            public void Setup(ref ParticleFloatValue val)
            {
                var minValue = velleza.util.Random.Float(Min.X, Min.Y);
                var maxValue = velleza.util.Random.Float(Max.X, Max.Y);

                // With no keys the particle keeps the drawn max value for its whole life; the
                // drawn min value is not used.
                if (Keys == null || Keys.Length == 0)
                {
                    val.Value = maxValue; return;
                }

                if (Keys.Length == 1)
                {
                    val.Value = minValue + (maxValue - minValue) * Keys[0].Y; return;
                }

                // A recycled particle keeps its old array, which is reused when it is long enough;
                // it may be longer than Keys, and only the first Keys.Length slots are written and
                // read.
                if (val.Keys == null || val.Keys.Length < Keys.Length)
                {
                    val.Keys = new float[Keys.Length];
                }

                // In this branch only val.Keys is filled and val.Value is not assigned; Update
                // writes Value once the particle's age falls inside a key segment.
                for (int i = 0; i < Keys.Length; i++)
                {
                    ParticleVec2 key = Keys[i];
                    val.Keys[i] = minValue + (maxValue - minValue) * key.Y;
                }
            }

            /// <summary>
            /// Interpolates val.Keys linearly over the key ages, so Keys are expected in ascending
            /// X order.
            /// </summary>
            public void Update(float age, ref ParticleFloatValue val)
            {
                // With zero or one key the value from Setup stays constant.
                if (Keys == null || Keys.Length <= 1)
                {
                    return;
                }

                // The first segment that brackets age wins, so at a shared boundary the earlier
                // segment is used; an age outside every segment leaves Value unchanged.
                for (int i = 0; i < Keys.Length - 1; i++)
                {
                    if (age >= Keys[i].X && age <= Keys[i + 1].X)
                    {
                        // Example with val.Keys 0, 10, 2 at ages 0, 0.5, 1: age 0.25 falls in
                        // segment 0 and gives 0 + (10 - 0) * 0.25 / 0.5 = 5.
                        val.Value = val.Keys[i] + (val.Keys[i + 1] - val.Keys[i]) * (age - Keys[i].X) / (Keys[i + 1].X - Keys[i].X);
                        return;
                    }
                }
            }
        }

        public class ParticleColorValue
        {
            public Color Value;
            public Color[] Keys;
        }

        public class ParticleColorGraph
        {
            /// <summary>
            /// Keys pair a normalised age with a colour and must be in ascending Time order for
            /// Update's search.
            /// </summary>
            public ColorKey[] Keys;

            /// <summary>
            /// The particle starts with the first key's full colour, alpha included; with no keys
            /// the colour is left as it was.
            /// </summary>
            public void Setup(ref Color val)
            {
                if (Keys == null || Keys.Length < 1)
                {
                    return;
                }

                val = Keys[0].Color;
            }

            public void Update(float age, ref Color val)
            {
                // With zero keys the loop bound is -1 and nothing happens; with one key the colour
                // from Setup stays.
                if (Keys == null || Keys.Length == 1)
                {
                    return;
                }

                for (int i = 0; i < Keys.Length - 1; i++)
                {
                    if (age >= Keys[i].Time && age <= Keys[i + 1].Time)
                    {
                        // Example: red goes from 0 at Time 0 to 200 at Time 0.5; at age 0.25, p =
                        // 0.5 and red becomes 100.
                        float p = (age - Keys[i].Time) / (Keys[i + 1].Time - Keys[i].Time);
                        Color f = Keys[i].Color;
                        Color t = Keys[i + 1].Color;
                        // Only red, green and blue are interpolated; alpha is set afterwards by
                        // the emitter from the Alpha graph, or forced to 255.
                        val.Red = (byte)Mathf.Clamp(f.Red + (t.Red - f.Red) * p, 0.0f, 255.0f);
                        val.Green = (byte)Mathf.Clamp(f.Green + (t.Green - f.Green) * p, 0.0f, 255.0f);
                        val.Blue = (byte)Mathf.Clamp(f.Blue + (t.Blue - f.Blue) * p, 0.0f, 255.0f);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Per-particle wave state: angles are in degrees, and Sin and Cos store the direction
        /// along which the wave offset is applied.
        /// </summary>
        public class ParticleWaveValue
        {
            public float Value;
            public float DirectionAngle;
            public float Sin;
            public float Cos;
            public float Speed;
            public float Length;

            /// <summary>
            /// PrevValue holds the absolute wave offset from the previous update, so Update can
            /// return only the change.
            /// </summary>
            internal float PrevValue;
            internal float StartAngle;
        }

        public class ParticleWaveGraph
        {
            public ParticleVec2 Speed;
            public ParticleVec2 DirectionAngle;
            public ParticleVec2 Length;
            public ParticleVec2 StartAngle;

            /// <summary>
            /// Picks this particle's speed, amplitude, direction and phase from the graph's ranges
            /// and caches the sine and cosine of the direction.
            /// </summary>
            public void Setup(ref ParticleWaveValue val)
            {
                val.Speed = velleza.util.Random.Float(Speed.X, Speed.Y);
                val.Length = velleza.util.Random.Float(Length.X, Length.Y);
                val.DirectionAngle = velleza.util.Random.Float(DirectionAngle.X, DirectionAngle.Y);
                val.Sin = Mathf.SinDeg(val.DirectionAngle);
                val.Cos = Mathf.CosDeg(val.DirectionAngle);
                val.StartAngle = velleza.util.Random.Float(StartAngle.X, StartAngle.Y);
                // Seeding PrevValue with the wave's value at age 0 makes the first Update return
                // only the movement since spawn, not a jump to the full offset.
                val.PrevValue = val.Length * Mathf.SinDeg(val.StartAngle);
            }

            /// <summary>
            /// Speed counts full cycles over the particle's lifetime, because age runs from 0 to 1.
            /// Example: Length 10, Speed 1, StartAngle 0 gives an absolute offset of 10 at age 0.25
            /// and 0 again at age 0.5.
            /// </summary>
            public void Update(float age, ref ParticleWaveValue val)
            {
                var v = val.Length * Mathf.SinDeg(age * (360 * val.Speed) + val.StartAngle);
                // Value is the change since the last update, so adding it to the position each
                // frame sums to the current absolute offset minus the offset at spawn.
                val.Value = v - val.PrevValue;
                val.PrevValue = v;
            }
        }

        public class PointShape : ParticleEmitterShape
        {
            /// <summary>
            /// PointShape has no fields, so this one instance is shared as every emitter's default
            /// shape.
            /// </summary>
            public static readonly PointShape Singleton = new PointShape();

            public void Initialize(ParticleEmitter emitter, Particle particle)
            {
                particle.Position = emitter.Offset;
            }
        }

        public class RingShape : ParticleEmitterShape
        {
            public ParticleVec2 Angle;
            public ParticleVec2 Radius;

            /// <summary>
            /// Places the particle on a ring around the emitter offset, using a random angle in
            /// degrees and a random radius.
            /// </summary>
            public void Initialize(ParticleEmitter emitter, Particle particle)
            {
                float angle = velleza.util.Random.Float(Angle.X, Angle.Y);
                float cos = Mathf.CosDeg(angle);
                float sin = Mathf.SinDeg(angle);
                float radius = velleza.util.Random.Float(Radius.X, Radius.Y);

                // Example: Offset (0,0), angle 90 and radius 10 give the position (0, 10).
                particle.Position = new ParticleVec2(emitter.Offset.X + cos * radius, emitter.Offset.Y + sin * radius);
                // AddParticles turns this angle into the particle's Cos and Sin, so Velocity moves
                // it outward along the radius.
                particle.Angle = angle;
            }
        }

        public class RectRingShape : ParticleEmitterShape
        {
            public ParticleVec2 Size;

            public void Initialize(ParticleEmitter emitter, Particle particle)
            {
                float x, y;
                // The random integer selects an edge of the rectangle centred on the emitter
                // offset: cases 0 and 1 are the edges at y = -Size.Y/2 and y = +Size.Y/2, case 2
                // is the edge at x = -Size.X/2, and default covers x = +Size.X/2.
                switch (velleza.util.Random.Int(0, 4))
                {
                    case 0:
                        y = -Size.Y / 2;
                        x = velleza.util.Random.Float(0, Size.X) - Size.X / 2;
                        break;
                    case 1:
                        y = Size.Y / 2;
                        x = velleza.util.Random.Float(0, Size.X) - Size.X / 2;
                        break;
                    case 2:
                        x = -Size.X / 2;
                        y = velleza.util.Random.Float(0, Size.Y) - Size.Y / 2;
                        break;
                    default:
                        x = Size.X / 2;
                        y = velleza.util.Random.Float(0, Size.Y) - Size.Y / 2;
                        break;
                }
                particle.Position = new ParticleVec2(emitter.Offset.X + x, emitter.Offset.Y + y);
                // The angle points from the rectangle's centre to the spawn point, so velocity
                // carries the particle outward. Example: Size (100,50) with x = 50 and y = 0 gives
                // 0 degrees.
                particle.Angle = Mathf.Atan2Deg(y, x);
            }
        }

        public class RectangleShape : ParticleEmitterShape
        {
            public ParticleVec2 Size;
            public ParticleVec2 Direction;

            public void Initialize(ParticleEmitter emitter, Particle particle)
            {
                // Spawns uniformly inside a Size rectangle centred on the emitter offset; the
                // movement angle is drawn from the Direction range and does not depend on the
                // position.
                particle.Position = new ParticleVec2(emitter.Offset.X + velleza.util.Random.Float(0, Size.X) - Size.X / 2, emitter.Offset.Y + velleza.util.Random.Float(0, Size.Y) - Size.Y / 2);
                particle.Angle = velleza.util.Random.Float(Direction.X, Direction.Y);
            }
        }

        /// <summary>
        /// One particle stream. Settings come from ParseEmitter; Reset arms the timers; Update ages
        /// the particles and then spawns new ones; Draw renders them. Timer values are handled as
        /// milliseconds: Delay and Duration seconds are multiplied by 1000 and the update delta is
        /// divided by 1000.
        /// </summary>
        public class ParticleEmitter
        {
            /// <summary>
            /// A static scratch colour that Draw fills for each particle and passes by ref to
            /// drawTextureQuad; its contents matter only within one loop iteration.
            /// </summary>
            static private Color _tempColor;

            public enum TextureMode
            {
                Single,
                Random,
                Sequence,
                RandomSequence
            }

            /// <summary>
            /// An empty array by default, so Draw's index check skips every particle instead of
            /// indexing a null array.
            /// </summary>
            public Texture2D[] Textures = new Texture2D[0];

            public ParticleEmitterShape Shape = PointShape.Singleton;

            /// <summary>
            /// Ranges for random picks. TTL is in seconds and is compared with Life, which grows by
            /// delta seconds. Frequency is compared with a millisecond difference. Duration and
            /// Delay are in seconds and are converted to milliseconds in Reset.
            /// </summary>
            public ParticleVec2 TTL;
            public ParticleVec2 Force;
            public ParticleVec2 ForceDirection;
            public ParticleVec2 WaveDirection;
            public ParticleVec2 Count;
            public ParticleVec2 Frequency;
            /// <summary>
            /// The number of texture frames a particle advances per update in the sequence modes;
            /// XML can override the 0.5 default.
            /// </summary>
            public ParticleVec2 TextureSpeed = new ParticleVec2(0.5f, 0.5f);
            public ParticleVec2 Duration;
            public bool HasDuration;
            public float CurrentDuration;
            public ParticleVec2 Offset;
            public ParticleVec2 Delay;
            public bool HasDelay;
            /// <summary>
            /// CurrentDelay is the drawn delay in milliseconds; CurrentDelayEnd is the timer value
            /// at which spawning may begin.
            /// </summary>
            public float CurrentDelay;
            public float CurrentDelayEnd;

            /// <summary>
            /// A null graph means the property is off; AddParticles then gives defaults (alpha 1,
            /// scale 1, zero velocity, wave and rotations).
            /// </summary>
            public ParticleFloatGraph Alpha;
            public ParticleFloatGraph ScaleX;
            public ParticleFloatGraph ScaleY;
            public ParticleFloatGraph Velocity;
            public ParticleWaveGraph Wave;
            public ParticleFloatGraph Rotation;
            public ParticleFloatGraph RotationX;
            public ParticleFloatGraph RotationY;
            public ParticleColorGraph Color;
            public Color[] RandomColors;
            public ParticleVec2 RandomColorSpeed;

            public bool Additive;
            public bool Align;
            public TextureMode TexMode;
            /// <summary>
            /// The fraction of the texture's draw size that sits on the particle position; (0.5,
            /// 0.5) centres the quad.
            /// </summary>
            public ParticleVec2 Pivot = new ParticleVec2(0.5f, 0.5f);
            public bool Burst;

            public ParticleEmitter Next;
            public bool Stopped;

            private float LastUpdateTime;
            private float EndTime;
            /// <summary>
            /// Head of a singly linked list of live particles, with the newest first; ParticleCount
            /// must match the list length, because IsActive relies on it.
            /// </summary>
            private Particle Particles;
            public int ParticleCount;
            private bool Bursted;
            private float LastEmitTime;

            /// <summary>
            /// Arms the emitter for a new run. It must be called before the first Update, because
            /// Update measures its first delta from LastUpdateTime.
            /// </summary>
            public void Reset()
            {
                LastUpdateTime = Platform.GetTimer();

                // Example: Delay (1,1) and Duration (2,2) at timer 5000 give CurrentDelayEnd 6000
                // and EndTime 8000, since the delay is added to EndTime when HasDelay is set.
                CurrentDelay = velleza.util.Random.Float(Delay.X, Delay.Y) * 1000;
                CurrentDelayEnd = LastUpdateTime + CurrentDelay;

                EndTime = LastUpdateTime + velleza.util.Random.Float(Duration.X, Duration.Y) * 1000;

                if (HasDelay)
                {
                    EndTime += CurrentDelay;
                }

                // Clearing Bursted lets a burst emitter fire again, and LastEmitTime 0 makes a
                // continuous emitter spawn on its first eligible update.
                Bursted = false;
                LastEmitTime = 0.0f;
                Stopped = false;
            }

            /// <summary>
            /// SysPos, emitterX and emitterY only offset newly spawned particles; particles that
            /// already exist do not follow later changes to them.
            /// </summary>
            public void Update(ParticleVec2 SysPos, float emitterX, float emitterY)
            {
                var timer = Platform.GetTimer();
                // The delta is the number of seconds since the previous Update or Reset.
                var delta = (timer - LastUpdateTime) / 1000.0f;
                LastUpdateTime = timer;
                Particle p = Particles;
                Particle prev = null;                
                Particle n;

                while (p != null)
                {
                    // Next is read before Release, because Release overwrites p.Next to link p
                    // into the free list.
                    n = p.Next;
                    p.Life += delta;

                    // An expired particle is unlinked from the list and handed back to the pool;
                    // prev only advances past particles that survive.
                    if (p.Life >= p.TTL)
                    {
                        if (prev == null)
                        {
                            Particles = Particles.Next;
                        }
                        else
                        {
                            prev.Next = p.Next;
                        }

                        ParticleCount--;
                        p.Release();
                    }
                    else
                    {
                        prev = p;
                        // Age runs from 0 toward 1 over the particle's life and drives every
                        // graph.
                        p.Age = p.Life / p.TTL;

                        // Force is added once per update, scaled by Age rather than delta, so the
                        // push grows as the particle ages.
                        p.Position.X += p.Force.X * p.Age;
                        p.Position.Y += p.Force.Y * p.Age;

                        if (Color != null)
                        {
                            Color.Update(p.Age, ref p.Color);
                        }
                        else if (RandomColors != null)
                        {
                            // The random-colour index advances at this particle's speed and wraps
                            // over the palette. Example: 3 colours, index 2.7, speed 1 and delta
                            // 0.5 give 3.2, which is colour 3 % 3 = 0.
                            p.RandomColorIndex += p.RandomColorSpeed * delta;
                            int ri = (int)p.RandomColorIndex;
                            p.Color = RandomColors[ri % RandomColors.Length];
                        }

                        if (Alpha != null)
                        {
                            Alpha.Update(p.Age, ref p.Alpha);
                            // The RGB code above may replace the whole colour, so alpha is
                            // reapplied here from the Alpha graph, or set to 255 without one.
                            p.Color.Alpha = (byte)(p.Alpha.Value * 255);
                        }
                        else
                        {
                            p.Color.Alpha = 255;
                        }

                        // Without a ScaleY graph, Y scale copies X scale, so one "Scale" graph
                        // scales uniformly; without a ScaleX graph, neither scale value changes.
                        if (ScaleX != null)
                        {
                            ScaleX.Update(p.Age, ref p.ScaleX);

                            if (ScaleY != null)
                            {
                                ScaleY.Update(p.Age, ref p.ScaleY);
                            }
                            else
                            {
                                p.ScaleY.Value = p.ScaleX.Value;
                            }
                        }

                        if (Velocity != null)
                        {
                            Velocity.Update(p.Age, ref p.Velocity);
                            // Velocity is in units per second along the spawn angle; ParseEmitter
                            // has already converted the XML values from per-0.016-second units.
                            p.Position.X += p.Velocity.Value * delta * p.Cos;
                            p.Position.Y += p.Velocity.Value * delta * p.Sin;
                        }

                        if (Wave != null)
                        {
                            Wave.Update(p.Age, ref p.Wave);
                            // The wave adds only the change since the last update, projected onto
                            // the wave's own direction.
                            p.Position.Y += p.Wave.Value * p.Wave.Sin;
                            p.Position.X += p.Wave.Value * p.Wave.Cos;
                        }

                        if (Rotation != null)
                        {
                            Rotation.Update(p.Age, ref p.Rot);
                        }

                        if (RotationX != null)
                        {
                            RotationX.Update(p.Age, ref p.RotX);
                        }

                        if (RotationY != null)
                        {
                            RotationY.Update(p.Age, ref p.RotY);
                        }

                        // In the sequence modes the index moves by TextureSpeed per update and
                        // wraps. Example: 4 textures at speed 0.5 go 0, 0.5, 1, …, 3.5, 0, so each
                        // frame shows for two updates.
                        switch (TexMode)
                        {
                            case TextureMode.Sequence:
                            case TextureMode.RandomSequence:
                                p.TextureIndex = (p.TextureIndex + p.TextureSpeed) % Textures.Length;
                                break;
                        }
                    }

                    p = n;
                }

                // New particles are spawned after the aging pass, so they are not aged or moved
                // until the next Update.
                AddParticles(SysPos, emitterX, emitterY);
            }

            public void Draw()
            {
                Texture2D tex = null;

                // The blend mode is set once for all of this emitter's particles.
                if (Additive)
                {
                    Render2D.setBlendMode(velleza.BlendMode.ADD);
                }
                else
                {
                    Render2D.setBlendMode(velleza.BlendMode.NORMAL);
                }

                var p = Particles;
                var dx1 = 0.0f;
                var dy1 = 0.0f;
                var dx2 = 0.0f;
                var dy2 = 0.0f;
                var globalAlpha = Render2D.getGlobalAlpha();

                while (p != null)
                {           
                    // The particle colour is combined with the renderer's global alpha into the
                    // scratch colour; particles that end up fully transparent are skipped before
                    // any geometry work.
                    _tempColor.AssignAndPreMultiply(ref p.Color, globalAlpha);

                    if (_tempColor.Alpha <= 0)
                    {
                        p = p.Next;
                        continue;
                    }

                    // Particles whose texture index is outside the array, or whose texture slot is
                    // null, are skipped.
                    int texIndex = (int)p.TextureIndex;

                    if (texIndex < 0 || texIndex >= Textures.Length)
                    {
                        p = p.Next;
                        continue;
                    }

                    Texture2D pTex = Textures[(int)p.TextureIndex];

                    if (pTex == null)
                    {
                        p = p.Next;
                        continue;
                    }

                    // beginQuad is called only when the texture differs from the previous drawn
                    // particle's texture, and the pivot corner offsets are recomputed only then.
                    if (pTex != tex)
                    {
                        Render2D.beginQuad(pTex.handle, 0xFFFFFF, 1, 0);
                        tex = pTex;
                        // Example: a 64x32 texture with pivot (0.5, 0.5) gives dx1 -32, dx2 32,
                        // dy1 -16 and dy2 16.
                        dx1 = -pTex.drawWidth * Pivot.X;
                        dy1 = -pTex.drawHeight * Pivot.Y;
                        dx2 = (pTex.drawWidth * (1 - Pivot.X));
                        dy2 = (pTex.drawHeight * (1 - Pivot.Y));
                    }

                    float x1;
                    float y1;
                    float x2;
                    float y2;
                    float x3;
                    float y3;
                    float x4;
                    float y4;

                    float px = p.Position.X;
                    float py = p.Position.Y;
                    float psx = p.ScaleX.Value;
                    float psy = p.ScaleY.Value;

                    // The full path is used only when an X or Y rotation is set; with both at
                    // zero, A..D reduce to the 2D matrix below, which is cheaper to compute.
                    if (p.RotX.Value != 0.0f || p.RotY.Value != 0.0f)
                    {
                        float ccx = Mathf.CosDeg(p.RotX.Value);
                        float cny = Mathf.CosDeg(p.RotY.Value);
                        float cnz = Mathf.CosDeg(p.Rot.Value);
                        float scx = Mathf.SinDeg(p.RotX.Value);
                        float sny = Mathf.SinDeg(p.RotY.Value);
                        float snz = Mathf.SinDeg(p.Rot.Value);
                        // A, B, C and D are the x and y rows of the rotation
                        // Rz(Rot)·Ry(RotY)·Rx(RotX), with scale applied to its first two columns
                        // and depth dropped, so the quad is projected flat.
                        float A = cny * cnz * psx;
                        float B = cny * snz * psx;
                        float C = (scx * sny * cnz - ccx * snz) * psy;
                        float D = (scx * sny * snz + ccx * cnz) * psy;
                        float dx1A = dx1 * A;
                        float dx1B = dx1 * B;
                        float dx2A = dx2 * A;
                        float dx2B = dx2 * B;
                        float dy1C = dy1 * C;
                        float dy1D = dy1 * D;
                        float dy2C = dy2 * C;
                        float dy2D = dy2 * D;

                        // The corners go (dx1,dy1), (dx2,dy1), (dx2,dy2), (dx1,dy2), each
                        // transformed and then moved to the particle position.
                        x1 = dx1A + dy1C + px;
                        y1 = dx1B + dy1D + py;
                        x2 = dx2A + dy1C + px;
                        y2 = dx2B + dy1D + py;
                        x3 = dx2A + dy2C + px;
                        y3 = dx2B + dy2D + py;
                        x4 = dx1A + dy2C + px;
                        y4 = dx1B + dy2D + py;
                    }
                    else
                    {
                        // A 2D rotation plus scale: x = dx·cos·sx − dy·sin·sy and y = dx·sin·sx +
                        // dy·cos·sy. Example: Rot 90, scale 1 and corner (32, −16) give (16, 32).
                        float ct = Mathf.CosDeg(p.Rot.Value);
                        float st = Mathf.SinDeg(p.Rot.Value);
                        float m00 = ct * psx;
                        float m01 = st * psx;
                        float m10 = -st * psy;
                        float m11 = ct * psy;
                        float dy1m10 = dy1 * m10;
                        float dy1m11 = dy1 * m11;
                        float dy2m10 = dy2 * m10;
                        float dy2m11 = dy2 * m11;

                        x1 = dx1 * m00 + dy1m10 + px;
                        y1 = dx1 * m01 + dy1m11 + py;
                        x2 = dx2 * m00 + dy1m10 + px;
                        y2 = dx2 * m01 + dy1m11 + py;
                        x3 = dx2 * m00 + dy2m10 + px;
                        y3 = dx2 * m01 + dy2m11 + py;
                        x4 = dx1 * m00 + dy2m10 + px;
                        y4 = dx1 * m01 + dy2m11 + py;
                    }

                    // The texture's own corner coordinates are passed in the same order as the
                    // quad's corners.
                    Render2D.drawTextureQuad(ref _tempColor, x1, y1, x2, y2, x3, y3, x4, y4, pTex.x1, pTex.y1, pTex.x2, pTex.y2, pTex.x3, pTex.y3, pTex.x4, pTex.y4, 0, 0, 0, 0);
                    p = p.Next;
                }
            }

            private void AddParticles(ParticleVec2 SysPos, float emitterX, float emitterY)
            {
                int timer = Platform.GetTimer();

                // Nothing spawns before the delay has elapsed.
                if (HasDelay && timer < CurrentDelayEnd)
                {
                    return;
                }

                // This reads as Stopped || (HasDuration && timer >= EndTime); either condition
                // stops spawning, but live particles keep updating.
                if (Stopped || HasDuration && timer >= EndTime)
                {
                    return;
                }

                int cnt = 0;

                // A burst spawns its Count once per Reset. Example: Count (5,10) draws, say, 7.8,
                // which truncates to 7 particles.
                if (Burst)
                {
                    if (!Bursted)
                    {
                        Bursted = true;
                        cnt = (int)velleza.util.Random.Float(Count.X, Count.Y);
                    }
                }
                else
                {
                    // The interval is redrawn on every call and compared in milliseconds; the
                    // LastEmitTime == 0 case makes the first batch appear immediately after Reset.
                    float f = velleza.util.Random.Float(Frequency.X, Frequency.Y);
                    float df = timer - LastEmitTime;

                    if (df >= f || LastEmitTime == 0)
                    {
                        cnt = (int)velleza.util.Random.Float(Count.X, Count.Y);
                        LastEmitTime = timer;
                    }
                }

                while (cnt > 0)
                {
                    // Recycled particles keep all their old fields except colour, so every field
                    // below is reassigned on each spawn.
                    var particle = Particle.Get();

                    particle.Life = 0;
                    particle.TTL = velleza.util.Random.Float(TTL.X, TTL.Y);

                    // The shape sets Position relative to the emitter offset and sets Angle; the
                    // cosine and sine of that angle become the velocity direction.
                    Shape.Initialize(this, particle);
                    particle.Cos = Mathf.CosDeg(particle.Angle);
                    particle.Sin = Mathf.SinDeg(particle.Angle);

                    // The system position and the sprite's SystemX/SystemY are added once at
                    // spawn, which fixes the particle in sprite-local space.
                    particle.Position.X += SysPos.X + emitterX;
                    particle.Position.Y += SysPos.Y + emitterY;

                    if (Velocity != null)
                    {
                        Velocity.Setup(ref particle.Velocity);
                    }
                    else
                    {
                        particle.Velocity.Value = 0;
                    }

                    if (Wave != null)
                    {
                        Wave.Setup(ref particle.Wave);
                    }
                    else
                    {
                        particle.Wave.Value = 0;
                    }

                    if (ScaleX != null)
                    {
                        ScaleX.Setup(ref particle.ScaleX);
                    }
                    else
                    {
                        particle.ScaleX.Value = 1;
                    }

                    if (ScaleY != null)
                    {
                        ScaleY.Setup(ref particle.ScaleY);
                    }
                    else
                    {
                        // Without a ScaleY graph, Y scale starts equal to X scale.
                        particle.ScaleY.Value = particle.ScaleX.Value;
                    }

                    if (Rotation != null)
                    {
                        Rotation.Setup(ref particle.Rot);
                    }
                    else
                    {
                        particle.Rot.Value = 0;
                    }

                    if (RotationX != null)
                    {
                        RotationX.Setup(ref particle.RotX);
                    }
                    else
                    {
                        particle.RotX.Value = 0;
                    }

                    if (RotationY != null)
                    {
                        RotationY.Setup(ref particle.RotY);
                    }
                    else
                    {
                        particle.RotY.Value = 0;
                    }

                    // In the random-colour branch the colour stays at the white set by
                    // Particle.Get until the first Update picks a palette entry; the starting
                    // index is spread over the whole palette.
                    if (Color != null)
                    {
                        Color.Setup(ref particle.Color);
                    }
                    else if (RandomColors != null)
                    {
                        particle.RandomColorSpeed = velleza.util.Random.Float(RandomColorSpeed.X, RandomColorSpeed.Y);
                        particle.RandomColorIndex = velleza.util.Random.Float(0, RandomColors.Length);
                    }
                    else
                    {
                        particle.Color = new Color(255, 255, 255, 255);
                    }

                    if (Alpha != null)
                    {
                        Alpha.Setup(ref particle.Alpha);
                    }
                    else
                    {
                        particle.Alpha.Value = 1;
                    }

                    // The Alpha value, nominally 0..1, becomes the colour's alpha byte.
                    particle.Color.Alpha = (byte)(particle.Alpha.Value * 255);

                    // A single magnitude is drawn and multiplied by ForceDirection, so every
                    // particle's force points the same way and only its strength varies.
                    float force = velleza.util.Random.Float(Force.X, Force.Y);

                    // Random and RandomSequence start on a random texture; the two sequence modes
                    // also draw a per-particle frame speed.
                    switch (TexMode)
                    {
                        case TextureMode.Single:
                            particle.TextureIndex = 0;
                            particle.TextureSpeed = 0;
                            break;
                        case TextureMode.Random:
                            particle.TextureIndex = velleza.util.Random.Int(0, Textures.Length);
                            particle.TextureSpeed = 0;
                            break;
                        case TextureMode.Sequence:
                            particle.TextureIndex = 0;
                            particle.TextureSpeed = velleza.util.Random.Float(TextureSpeed.X, TextureSpeed.Y);
                            break;
                        case TextureMode.RandomSequence:
                            particle.TextureIndex = velleza.util.Random.Int(0, Textures.Length);
                            particle.TextureSpeed = velleza.util.Random.Float(TextureSpeed.X, TextureSpeed.Y);
                            break;
                    }

                    particle.Force = new ParticleVec2(ForceDirection.X * force, ForceDirection.Y * force);

                    // Align adds the spawn angle to the starting rotation, so the sprite faces its
                    // direction of motion.
                    if (Align)
                    {
                        particle.Rot.Value += particle.Angle;
                    }

                    // Pushing onto the head is O(1); because Draw walks from the head, newer
                    // particles are drawn first and older ones on top of them.
                    particle.Next = Particles;
                    Particles = particle;
                    ParticleCount++;
                    cnt--;
                }
            }

            public bool IsActive
            {
                get
                {                   
                    if (Burst)
                    {
                        // A burst emitter stays active until it has fired, unless stopped, and
                        // then while any particle is alive.
                        return (!Bursted && !Stopped) || ParticleCount > 0;
                    }
                    else
                    {
                        int timer = Platform.GetTimer();

                        // An emitter waiting out its delay counts as active even though nothing
                        // has spawned yet.
                        if (HasDelay && timer < CurrentDelayEnd)
                        {
                            return true;
                        }

                        // A continuous emitter stays active while it has no duration and is not
                        // stopped, while any particle is alive, or until EndTime, even after Stop.
                        return (!HasDuration && !Stopped) || ParticleCount > 0 || (Platform.GetTimer() <= EndTime);
                    }
                }
            }
        }

        /// <summary>
        /// One loaded effect: Emitters is the head of the emitter chain linked through Next, and
        /// Position is added to every newly spawned particle.
        /// </summary>
        public class ParticleSystem
        {
            public ParticleEmitter Emitters;
            internal string path;
            /// <summary>
            /// Triggered is set by Trigger; ParticleSprite removes a system only once it is
            /// triggered and no longer Active.
            /// </summary>
            internal bool Triggered;
            public ParticleVec2 Position;
            public Sprite2D TargetSprite;
            private ParticleVec2 TargetSpriteInitialPos;
            private ParticleVec2 TargetSpriteLocalPos;
            private bool TargetSpriteInitialized;

            /// <summary>
            /// When a target sprite is set, Position follows that sprite, measured in this sprite's
            /// local space.
            /// </summary>
            public void Update(ParticleSprite particleSprite)
            {
                if (TargetSprite != null)
                {
                    if (!TargetSpriteInitialized && TargetSprite.Parent != null)
                    {
                        // On the first update after the target has a parent, its position is
                        // mapped from the parent's space to global space and then into this
                        // sprite's local space; this result and the target's local X/Y are stored
                        // as the baseline.
                        var sp = TargetSprite.Parent.LocalToGlobal(TargetSprite.X, TargetSprite.Y);

                        var sp2 = particleSprite.GlobalToLocal(sp.x, sp.y);

                        TargetSpriteLocalPos.X = sp2.x;
                        TargetSpriteLocalPos.Y = sp2.y;
                        TargetSpriteInitialPos.X = TargetSprite.X;
                        TargetSpriteInitialPos.Y = TargetSprite.Y;

                        TargetSpriteInitialized = true;
                    }

                    // The target's movement since the baseline is added without conversion, so it
                    // is in the target parent's units. Example: baseline local (200,150) and the
                    // target moving from (10,10) to (15,12) give Position (205,152).
                    Position.X = TargetSpriteLocalPos.X + TargetSprite.X - TargetSpriteInitialPos.X;
                    Position.Y = TargetSpriteLocalPos.Y + TargetSprite.Y - TargetSpriteInitialPos.Y;
                }

                for (var e = Emitters; e != null; e = e.Next)
                {
                    e.Update(Position, particleSprite.SystemX, particleSprite.SystemY);
                }
            }

            public void Draw()
            {
                for (var e = Emitters; e != null; e = e.Next)
                {
                    e.Draw();
                }
            }

            /// <summary>
            /// True while any emitter is active; a system with no emitters is never active, so it
            /// is removed right after being triggered.
            /// </summary>
            public bool Active
            {
                get
                {
                    for (var e = Emitters; e != null; e = e.Next)
                    {
                        if (e.IsActive)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Resets every emitter and marks the system triggered, which makes it eligible for
            /// removal once it goes inactive.
            /// </summary>
            public void Trigger()
            {
                for (var e = Emitters; e != null; e = e.Next)
                {
                    e.Reset();
                }

                Triggered = true;
            }

            /// <summary>
            /// Stops spawning only; existing particles live out their TTL.
            /// </summary>
            public void Stop()
            {
                for (var e = Emitters; e != null; e = e.Next)
                {
                    e.Stopped = true;
                }
            }

            /// <summary>
            /// Every call builds new emitter objects, so two triggers of one path share no particle
            /// state. It returns null when the asset or its root element is missing or cannot be
            /// parsed.
            /// </summary>
            public static ParticleSystem Get(string path)
            {
                // The shared XML cache is checked first; otherwise the asset text is loaded and
                // parsed.
                Xml xml = XmlLoader.XMLCACHE[path];

                if (xml == null)
                {
                    string file = Asset.Load<string>(path);

                    if (file == null)
                    {
                        return null;
                    }

                    xml = Xml.Parse(file, false);

                    if (xml == null)
                    {
                        return null;
                    }
                }

                var ps = new ParticleSystem();
                // The first element child is the root; only its direct children named Emitter are
                // used, and they are chained in document order.
                var n = xml.children.Find(x => x.nodeType == Xml.NodeType.Element);

                if (n == null)
                {
                    return null;
                }

                ParticleEmitter prev = null;

                foreach (var c in n.children)
                {
                    if (c.nodeName != "Emitter")
                    {
                        continue;
                    }

                    var emitter = ParseEmitter(c);

                    if (ps.Emitters == null)
                    {
                        ps.Emitters = emitter;
                    }
                    else
                    {
                        prev.Next = emitter;
                    }

                    prev = emitter;
                }

                return ps;
            }

            /// <summary>
            /// A null attribute leaves vec unchanged, so field defaults such as Pivot and
            /// TextureSpeed survive. Example: "3" gives (3,3), "1,4" gives (1,4), and parts after
            /// the second comma are ignored.
            /// </summary>
            private static void ParseParticleVec2(string str, ref ParticleVec2 vec)
            {
                if (str == null)
                {
                    return;
                }

                var v2 = str.Split(new[] { ",", }, StringSplitOptions.None);

                if (v2.Length > 0)
                {
                    vec.X = v2[0].ToFloat();
                }

                if (v2.Length > 1)
                {
                    vec.Y = v2[1].ToFloat();
                }
                else
                {
                    vec.Y = vec.X;
                }
            }

            /// <summary>
            /// Keys are separated by spaces and each key is an "x,y" pair. Example: "0,0 0.5,1
            /// 1,0.2" gives three keys; a missing attribute gives an empty array, so the graph uses
            /// its max value.
            /// </summary>
            private static ParticleVec2[] ParseParticleVec2Array(string str)
            {
                if (str == null)
                {
                    return new ParticleVec2[0];
                }

                var arr = str.Split(new[] { " ", }, StringSplitOptions.None);
                var res = new ParticleVec2[arr.Length];

                for (int i = 0; i < arr.Length; i++)
                {
                    ParseParticleVec2(arr[i], ref res[i]);
                }

                return res;
            }

            /// <summary>
            /// Reads the Min, Max and Keys attributes of a graph element.
            /// </summary>
            private static void ParseFloatGraph(Xml n, ref ParticleFloatGraph g)
            {
                ParseParticleVec2(n["Min"], ref g.Min);
                ParseParticleVec2(n["Max"], ref g.Max);
                g.Keys = ParseParticleVec2Array(n["Keys"]);
            }

            /// <summary>
            /// Reads the Length, Speed, DirectionAngle and StartAngle ranges of a Wave element.
            /// </summary>
            private static void ParseWaveGraph(Xml n, ref ParticleWaveGraph g)
            {
                ParseParticleVec2(n["Length"], ref g.Length);
                ParseParticleVec2(n["Speed"], ref g.Speed);
                ParseParticleVec2(n["DirectionAngle"], ref g.DirectionAngle);
                ParseParticleVec2(n["StartAngle"], ref g.StartAngle);
            }

            /// <summary>
            /// Builds one emitter from its attributes and its graph child elements; an unrecognised
            /// attribute value keeps that field's default.
            /// </summary>
            public static ParticleEmitter ParseEmitter(Xml xml)
            {
                var e = new ParticleEmitter();
                string val;

                ParseParticleVec2(xml["Count"], ref e.Count);
                ParseParticleVec2(xml["TTL"], ref e.TTL);
                ParseParticleVec2(xml["Frequency"], ref e.Frequency);
                ParseParticleVec2(xml["Force"], ref e.Force);
                ParseParticleVec2(xml["ForceDirection"], ref e.ForceDirection);
                ParseParticleVec2(xml["TextureSpeed"], ref e.TextureSpeed);
                ParseParticleVec2(xml["Pivot"], ref e.Pivot);

                // Only the presence of Duration and Delay turns on time limits, so an attribute
                // value of "0" still sets HasDuration or HasDelay.
                val = xml["Duration"];

                if (val != null)
                {
                    e.HasDuration = true;
                    ParseParticleVec2(val, ref e.Duration);
                }

                val = xml["Delay"];

                if (val != null)
                {
                    e.HasDelay = true;
                    ParseParticleVec2(val, ref e.Delay);
                }

                val = xml["Burst"];
                // Flags accept exactly "true" or "yes", with case significant; any other value
                // means false.
                e.Burst = val != null && (val == "true" || val == "yes");

                val = xml["Texture"];

                // Texture names are separated by commas and trimmed; names that Texture2D.get does
                // not resolve are dropped, so later textures move down to lower indices.
                if (val != null)
                {
                    var arr = val.Split(new[] { ",", }, StringSplitOptions.None);
                    var texs = new List<Texture2D>();

                    foreach (string s in arr)
                    {
                        Texture2D tex = Texture2D.get(s.Trim());

                        if (tex != null)
                        {
                            texs.Add(tex);
                        }
                    }

                    e.Textures = texs.ToArray();
                }

                val = xml["TextureMode"];

                // An unknown mode string leaves TexMode at its default, Single.
                if (val != null)
                {
                    switch (val)
                    {
                        case "Single":
                            e.TexMode = ParticleEmitter.TextureMode.Single;
                            break;
                        case "Random":
                            e.TexMode = ParticleEmitter.TextureMode.Random;
                            break;
                        case "Sequence":
                            e.TexMode = ParticleEmitter.TextureMode.Sequence;
                            break;
                        case "RandomSequence":
                            e.TexMode = ParticleEmitter.TextureMode.RandomSequence;
                            break;
                    }
                }

                val = xml["Additive"];
                e.Additive = val != null && (val == "true" || val == "yes");

                val = xml["Align"];
                e.Align = val != null && (val == "true" || val == "yes");

                // Shape parameters are separated by spaces: "Ring radius angle", "RectRing size"
                // and "Rectangle size direction", each parameter a range such as "10,20"; an
                // unknown shape keeps the point shape.
                string shape = xml["Shape"];

                if (shape != null)
                {
                    string[] p = shape.Split(new[] { " ", }, StringSplitOptions.None);

                    if (p.Length > 0)
                    {
                        switch (p[0])
                        {
                            case "Ring":
                                var s1 = new RingShape();

                                if (p.Length > 1)
                                {
                                    ParseParticleVec2(p[1], ref s1.Radius);
                                }

                                if (p.Length > 2)
                                {
                                    ParseParticleVec2(p[2], ref s1.Angle);
                                }

                                e.Shape = s1;
                                break;
                            case "RectRing":
                                var s2 = new RectRingShape();

                                if (p.Length > 1)
                                {
                                    ParseParticleVec2(p[1], ref s2.Size);
                                }

                                e.Shape = s2;
                                break;
                            case "Rectangle":
                                var s3 = new RectangleShape();

                                if (p.Length > 1)
                                {
                                    ParseParticleVec2(p[1], ref s3.Size);
                                }

                                if (p.Length > 2)
                                {
                                    ParseParticleVec2(p[2], ref s3.Direction);
                                }

                                e.Shape = s3;
                                break;
                        }
                    }
                }

                // A later child element of the same kind replaces an earlier one.
                foreach (Xml n in xml.children)
                {
                    switch (n.nodeName)
                    {
                        case "Alpha":
                            e.Alpha = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.Alpha);
                            break;
                        case "ScaleX":
                        // "Scale" is an alias for ScaleX; without a ScaleY element it scales both
                        // axes.
                        case "Scale":
                            e.ScaleX = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.ScaleX);
                            break;
                        case "ScaleY":
                            e.ScaleY = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.ScaleY);
                            break;
                        case "Velocity":
                            e.Velocity = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.Velocity);
                            // Velocity ranges are divided by 0.016, so XML values per 0.016
                            // seconds become units per second. Example: 2 becomes 125, which moves
                            // 2 units in a 0.016-second update.
                            e.Velocity.Min.X /= 0.016f;
                            e.Velocity.Min.Y /= 0.016f;
                            e.Velocity.Max.X /= 0.016f;
                            e.Velocity.Max.Y /= 0.016f;
                            break;
                        case "Wave":
                            e.Wave = new ParticleWaveGraph();
                            ParseWaveGraph(n, ref e.Wave);
                            break;
                        case "Rotation":
                            e.Rotation = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.Rotation);
                            break;
                        case "RotationX":
                            e.RotationX = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.RotationX);
                            break;
                        case "RotationY":
                            e.RotationY = new ParticleFloatGraph();
                            ParseFloatGraph(n, ref e.RotationY);
                            break;
                        case "Color":
                            {
                                var cg = new ParticleColorGraph();

                                val = n["Keys"];

                                if (val != null)
                                {
                                    // Colour keys are "time,colour" pairs separated by spaces; a
                                    // key without a colour part keeps a default Color.
                                    var keysStr = val.Split(new[] { " ", }, StringSplitOptions.None);
                                    cg.Keys = new ColorKey[keysStr.Length];

                                    for (int i = 0; i < keysStr.Length; i++)
                                    {
                                        var p = keysStr[i].Split(new[] { ",", }, StringSplitOptions.None);

                                        if (p.Length > 0)
                                        {
                                            cg.Keys[i].Time = p[0].ToFloat();
                                        }

                                        if (p.Length > 1)
                                        {
                                            // The parsed value is unpacked with bits 16–23, 8–15
                                            // and 0–7 as the first three constructor arguments and
                                            // bits 24–31 as the fourth.
                                            uint cl = velleza.util.Parser.parseColor(p[1], 0, -1);
                                            cg.Keys[i].Color = new Color((byte)((cl >> 16) & 0xFF), (byte)((cl >> 8) & 0xFF), (byte)(cl & 0xFF), (byte)((cl >> 24) & 0xFF));
                                        }
                                    }
                                }

                                e.Color = cg;
                            }
                            break;
                        case "RandomColor":
                            {
                                // The Colors palette is separated by spaces and unpacked the same
                                // way; Speed is the range for the per-particle palette speed in
                                // entries per second.
                                val = n["Colors"];

                                if (val != null)
                                {
                                    var arr = val.Split(new[] { " ", }, StringSplitOptions.None);
                                    e.RandomColors = new Color[arr.Length];

                                    for (int i = 0; i < arr.Length; i++)
                                    {
                                        uint cl = velleza.util.Parser.parseColor(arr[i], 0, -1);
                                        e.RandomColors[i] = new Color((byte)((cl >> 16) & 0xFF), (byte)((cl >> 8) & 0xFF), (byte)(cl & 0xFF), (byte)((cl >> 24) & 0xFF));
                                    }
                                }

                                ParseParticleVec2(n["Speed"], ref e.RandomColorSpeed);
                            }
                            break;
                    }
                }

                return e;
            }
        }

        public struct ColorKey
        {
            public float Time;
            public Color Color;
        }

        /// <summary>
        /// Pooled particle state: Life is in seconds, Age is Life/TTL, Next links both the live
        /// list and the free list, and the Value objects are kept across reuse.
        /// </summary>
        public class Particle
        {
            /// <summary>
            /// The head of the free list shared by all emitters.
            /// </summary>
            private static Particle _cache;

            public float Life;
            public float TTL;
            public float Age;
            public ParticleVec2 Position;

            public float TextureIndex;
            public float TextureSpeed;
            public float RandomColorIndex;
            public float RandomColorSpeed;

            public ParticleFloatValue Alpha = new ParticleFloatValue();
            public ParticleFloatValue ScaleX = new ParticleFloatValue();
            public ParticleFloatValue ScaleY = new ParticleFloatValue();
            public ParticleFloatValue Velocity = new ParticleFloatValue();
            public ParticleWaveValue Wave = new ParticleWaveValue();
            public ParticleFloatValue Rot = new ParticleFloatValue();
            public ParticleFloatValue RotX = new ParticleFloatValue();
            public ParticleFloatValue RotY = new ParticleFloatValue();
            public Color Color = new Color(255, 255, 255, 1);

            public float Angle;
            public float Cos;
            public float Sin;

            public ParticleVec2 Force;
            public Particle Next;

            /// <summary>
            /// Pops from the free list and resets only the colour to opaque white; every other
            /// field keeps its old value until AddParticles overwrites it.
            /// </summary>
            public static Particle Get()
            {
                Particle particle = _cache;

                if (particle != null)
                {
                    _cache = _cache.Next;
                    particle.Color.Alpha = 255;
                    particle.Color.Red = particle.Color.Green = particle.Color.Blue = 255;
                    return particle;
                }

                return new Particle();
            }

            /// <summary>
            /// Overwrites Next, so the caller must unlink the particle from its live list first.
            /// </summary>
            public void Release()
            {
                Next = _cache;
                _cache = this;
            }
        }

        /// <summary>
        /// Implementations must set Position, which AddParticles offsets afterwards, and should set
        /// Angle, which AddParticles turns into the velocity direction.
        /// </summary>
        public interface ParticleEmitterShape
        {
            void Initialize(ParticleEmitter emitter, Particle particle);
        }

        public List<ParticleSystem> Systems = new List<ParticleSystem>();

        /// <summary>
        /// An offset added to the position of every newly spawned particle in every system.
        /// </summary>
        public float SystemX;
        public float SystemY;

        private bool _active = true;

        /// <summary>
        /// Setting Active from false to true resets every system, which also restarts the delta
        /// clock, so the paused time is not applied to particles. While inactive, particles freeze
        /// but Draw still renders them.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (value != _active)
                {
                    _active = value;

                    if (_active)
                    {
                        foreach (var s in Systems)
                        {
                            s.Trigger();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Systems that are triggered and inactive are removed here; other systems update in list
        /// order.
        /// </summary>
        override public void UpdateBehaviours(float time, bool isParentVisible = true)
        {
            base.UpdateBehaviours(time, isParentVisible);

            if (_active)
            {
                // The index only advances when no system is removed, because RemoveAt shifts the
                // next system into slot n.
                for (var n = 0; n < Systems.Count;)
                {
                    var sys = Systems[n];

                    if (sys.Triggered && !sys.Active)
                    {
                        Systems.RemoveAt(n);
                    }
                    else
                    {
                        sys.Update(this);
                        ++n;
                    }
                }
            }
        }

        /// <summary>
        /// Systems draw in the order they were added, and later systems appear above earlier ones.
        /// </summary>
        override public void Draw()
        {
            for (var i = 0; i < Systems.Count; i++)
            {
                Systems[i].Draw();
            }
        }

        /// <summary>
        /// Adds the loaded system and, when the sprite is active, starts it at once; when inactive,
        /// it starts the next time Active becomes true. It returns null if loading fails.
        /// </summary>
        public ParticleSystem Trigger(string path, Sprite2D targetSprite = null)
        {
            ParticleSystem sys = ParticleSystem.Get(path);

            if (sys != null)
            {
                sys.TargetSprite = targetSprite;
                Systems.Add(sys);

                if (_active)
                {
                    sys.Trigger();
                }
            }

            return sys;
        }

        public string System
        {
            get { return ""; }
            // Assigning a path starts that system, like Trigger(value) with no target sprite.
            set
            {
                Trigger(value);
            }
        }

        /// <summary>
        /// Adds every non-null emitter texture of every system to the set before the base sprite
        /// adds its own.
        /// </summary>
        public override void MarkTextures(HashSet<Texture2D> set)
        {
            Systems.ForEach(system =>
            {
                for (var e = system.Emitters; e != null; e = e.Next)
                {
                    foreach (var tex in e.Textures)
                    {
                        if (tex != null)
                        {
                            set.Add(tex);
                        }
                    }
                }
            });

            base.MarkTextures(set);
        }
    }
}
