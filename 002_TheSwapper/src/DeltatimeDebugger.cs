/*
 * Debug entity that adds up scaled frame time from a start of -5 and draws the running sum as text
 * 20 units above its position, using its own scale and angle. It sets isUpdatedAlways and
 * isRenderedAlways, reports its X position as always flipped and does nothing when flipped.
 */
using TE;
using TE.Graphics.Rendering;
using TE.Graphics;
using AdvanceMath;
using System.Reflection;
using TE.Input;

namespace TheSwapper
{
    [EditorIcon("collectibleword_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    [EditableAttribute("DeltatimeDebugger", EditorImageName = "collectibleword_editoricon", Group = "Debug")]
    public class DeltatimeDebugger : Entity, IDontFlipXOnEditor
    {
        float time;

        readonly ITextStyle font = Program.Assets.fontDefault;
        readonly string textForProperty = "";
        readonly ColorF color = ColorF.White;
        readonly float maxAlpha = 0.6f;

        public DeltatimeDebugger()
        {
            RenderMoment = RenderMoment.GUILayers;
            isUpdatedAlways = true;
            isRenderedAlways = true;

            // Starts negative, so the shown value crosses zero after five seconds of scaled time.
            time = -5;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            time += deltaTime;
            
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            font.SetCorrection(true);
            font.DrawString(time.ToString(), XPosition, YPosition + 20, ZPosition, color, XScale, YScale, ZAngle, TextAlignment.Middle);
        }

        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped { get { return true; } }
    }
}
