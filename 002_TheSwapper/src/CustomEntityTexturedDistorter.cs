/*
 * Draws one chosen texture as a distortion map. The constructor adds a single draw entry flagged
 * as distorter, transparent and alpha-blended. The Texture setter loads the named texture and fits
 * the bounding shape to it. Each Update copies the entity's position, angle, scale and Color into
 * that entry before the base update. Both the setter and Update address item 0, so they depend on
 * the constructor having added that entry first.
 */
using TE;
using AdvanceMath;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace TheSwapper
{
    [Editable("CustomEntityTexturedDistorter", Info = "Used to import custom textures to the game, to be used as distortion maps.", Group = "Custom Entity Bases")]
    [Obfuscation(Feature = "properties renaming")]
    public class CustomEntityTexturedDistorter : CustomEntityTextured
    {
        public CustomEntityTexturedDistorter()
            : base()
        {
            Color = ColorF.White;
            TextureRenderData trd = TextureRenderData.Default();
            trd.IsDistorter = true;
            trd.IsTransparent = true;
            trd.BlendingMode = BlendingMode.Alpha;
            TexturedDrawList.Add(trd);
        }
        
        [Editable("Texture")]
        public string Texture
        { 
            get
            {
                return textureName;
            }
            set
            {
                // The texture field takes the lookup result even when it is null, but the name,
                // bounding shape and draw entry change only when a texture was found.
                texture = GraphicsManager.GetTexture(value, true);
                if (texture != null)
                {
                    textureName = value;
                    // The bounding shape is rebuilt from the texture's size at the current
                    // position and angle.
                    BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
                    EditorUpdate(0, 0);
                    TexturedDrawList.Items[0].Texture = texture;
                }
            }
        }

        [Editable("IsLightShaftSource", IsNotSerialized = true)]
        [Browsable(false)]
        public bool IsLightShaftSource
        {
            get
            {
                return isLightShaftSource;
            }
            set
            {
                isLightShaftSource = value;
            }
        }

        [Editable("IsTransparent", DefaultValue = false)]
        [Browsable(false)]
        public bool IsTransparent
        {
            get
            {
                return isTransparent;
            }
            set
            {
                isTransparent = value;
            }
        }

        [Editable("Color")]
        [Editor(typeof(ColorFEditorController), typeof(UITypeEditor))]
        public ColorF Color
        { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // These values are re-applied every frame so the draw entry follows the entity's
            // transform and tint.
            TexturedDrawList.Items[0].IsDistorter = true;
            TexturedDrawList.Items[0].Position = Position;
            TexturedDrawList.Items[0].Angle = ZAngle;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].BlendColor = Color;

            base.Update(deltaTime, realDeltaTime);
        }

        public override string ToString()
        {
            return Position.ToString() + "  " + textureName;
        }
    }
}
