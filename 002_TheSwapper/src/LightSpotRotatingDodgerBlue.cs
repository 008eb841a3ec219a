/*
 * Editor-placeable preset for a rotating spotlight in dodger blue. It passes 4 as the base
 * constructor's second argument.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;
using TE.Animations;

namespace TheSwapper
{
    [Editable("LightSpotRotatingDodgerBlue", EditorImageName = "spotlightblue_editoricon", Group = "Lights:Rotating")]
    public class LightSpotRotatingDodgerBlue : LightSpotRotating
    {
        public LightSpotRotatingDodgerBlue()
            : base(ColorF.DodgerBlue, 4)
        {
        }
    }
}
