/*
 * A physics-driven body that carries a point light, so the light moves with whatever the body
 * does. The constructor builds the light in DodgerBlue; each Update runs the base physics step and
 * then copies the body's position onto the light. The editable properties read and write straight
 * through to that light.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("LightOrbDodgerBlue", EditorImageName = "pointlightblue_editoricon", Group = "Lights:PhysicalizedOrbs")]
    public class LightOrbDodgerBlue : Physicalized
    {
        private readonly LightPoint light;

        protected float fogIlluminationIntensity = 1;

        public LightOrbDodgerBlue()
            : base(new Vector3D(), 32, 10, PhysicsCollisionGroup.StaticSolids, true)
        {
            // The origin position holds only until the first Update moves the light onto the body.
            light = new LightPoint(new Vector3D(), 500, ColorF.DodgerBlue, 1);
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);
            // Copied after base.Update so the light sits where the body ended this frame, not one
            // step behind.
            this.light.Position = this.Position;
        }

        /// <summary>
        /// The radius of the light in pixels.
        /// </summary>
        [Editable("Radius")]
        [Category("Light")]
        public float Radius
        {
            get
            {
                return this.light.Radius;
            }
            set
            {
                this.light.Radius = value;
                // The bounding shape is rebuilt as a sphere of the new radius centred on the
                // current Position, so the body's extent follows the light's reach.
                this.BoundingShape = new Sphere3D(this.Position, value);
            }
        }

        /// <summary>
        /// The intensity (or strength) of the light.
        /// </summary>
        [Editable("Intensity")]
        [Category("Light")]
        public float Intensity
        {
            get
            {
                return this.light.Intensity;
            }
            set
            {
                this.light.Intensity = value;
            }
        }

        /// <summary>
        /// The intensity (or strength) of the light when meeting the artificial "fog" in the level.
        /// </summary>
        [Editable("FogIlluminationIntensity", DefaultValue = 1.0f)]
        [Category("Light")]
        public float FogIlluminationIntensity
        {
            get
            {
                return this.light.FogIlluminationIntensity;
            }
            set
            {
                this.light.FogIlluminationIntensity = value;
            }
        }

        /// <summary>
        /// The light's diffuse color.
        /// </summary>
        [Description("The light's diffuse color.")]
        [Editable("Color")]
        [Category("Light")]
        [Editor(typeof(ColorFEditorController), typeof(UITypeEditor))]
        public ColorF Color
        {
            get
            {
                return this.light.Color;
            }
            set
            {
                this.light.Color = value;
            }
        }
    }
}
