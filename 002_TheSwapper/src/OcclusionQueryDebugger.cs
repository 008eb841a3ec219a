/*
 * Repeatedly issues an occlusion query for a 100-unit region at the entity's position and prints
 * the last finished result next to it. Update creates the query on its first call. After that,
 * each time the query reports Finished, Update copies its visible pixel count and visibility ratio
 * into fields and resubmits the same query object. Draw renders those two fields.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Debug entity that can be used to check occlusion queries.
    /// </summary>
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    [Editable("OcclusionQueryDebugger", EditorImageName = "action_editoricon", Group = "Debug")]
    public class OcclusionQueryDebugger : Entity, IDontFlipXOnEditor
    {
        private readonly ITextStyle font = Program.Assets.fontDefault;
        private readonly string text = "";
        private readonly string textForProperty = "";
        private readonly ColorF color = ColorF.White;
        private readonly float maxAlpha = 0.6f;
        private float time = 0;
        private OcclusionQuery query;
        /// <summary>
        /// This value and the coverage stay 0 until the first query finishes, so the early frames
        /// show zeros.
        /// </summary>
        private int queryResult;
        private float queryCoverage;

        /// <summary>
        /// Default constructor
        /// </summary>
        public OcclusionQueryDebugger()
        {
            RenderMoment = RenderMoment.BeforeFullScreenProcessingBegin;
            isUpdatedAlways = true;
            isRenderedAlways = true;

            time = -5;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            float size = 100;
            time += deltaTime;

            var q = query;
            if (q == null)
            {
                q = new OcclusionQuery();
                GameStateController.CalculateOcclusionQuery(q, Position, size);
                query = q;
            }
            else if (q.State == OcclusionQueryState.Finished)
            {
                queryResult = q.VisiblePixelCount;
                queryCoverage = q.PixelVisiblityRatio;

                // The query is resubmitted only after it reports Finished, so one entity has at
                // most one query in flight.
                GameStateController.CalculateOcclusionQuery(q, Position, size);
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            font.SetCorrection(true);
            // The text is offset 80 × YScale in Y from the entity and drawn at three times the
            // entity's scale.
            font.DrawString(queryResult.ToStringInvariant() + "   " + queryCoverage, XPosition, YPosition + 80 * YScale, ZPosition,
                color, XScale * 3, YScale * 3, ZAngle, TextAlignment.Center);
        }

        public void OnFlipXScale()
        {
            // empty
        }

        public bool IsXPosFlipped
        {
            get
            { return true; }
        }
    }
}
