using System;
using System.Linq;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Physics;
using ValraVel.TrueEngine.Graphics;
using AdvanceMath;
using System.ComponentModel;
using ValraVel.TrueEngine.Input;

namespace ValraVel.TheSwapper
{
    [TrueEngine.Editable("DoorMapIcon", UserAddable = false, IsNotSerialized = true)]
    public class DoorMapIcon : Entity, IDoorMapIcon, IMapRenderableObject
    {
        /// <summary>
        /// These fields are static, so one texture and both descriptions are shared by every icon.
        /// </summary>
        [FieldStaticInitAttribute("map_dooricon")]
        private static ITexture mapIcon;

        [FieldStaticInitAttribute("map_door_explored")]
        private static TranslatedString descExplored;

        [FieldStaticInitAttribute("map_door_unexplored")]
        private static TranslatedString descUnexplored;

        /// <summary>
        /// Once true, it stays true, because nothing in this class sets it back to false.
        /// </summary>
        public bool isExplored;

        private string targetLevelName;

        private DynamicValue customVisiblityScript;

        /// <summary>
        /// If the icon is not visible because then other room that leads to this room is not explored.
        /// If that is the case, this method should activate rendering of unexplored rooms that have this name.
        /// </summary>
        private string mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered;

        /// <summary>
        /// Gets or sets the property that caches the render pos on the map.
        /// </summary>
        private AdvanceMath.Vector2D renderPosOnMap;

        


        public DoorMapIcon()
        {
            // Info is created here so ShouldBeVisibleOnMap can set its flag without a null check.
            this.Info = new MapRenderableObjectInfo()
            {
                Magnet = new Magnet(),
            };
        }

        public string TargetLevelName { get { return targetLevelName; } set { targetLevelName = value; } }
        public DynamicValue CustomVisiblityScript { get { return customVisiblityScript; } set { customVisiblityScript = value; } }
        /// <summary>
        /// If the icon is not visible because then other room that leads to this room is not explored.
        /// If that is the case, this method should activate rendering of unexplored rooms that have this name.
        /// </summary>
        public string MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered { get { return mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered; } set { mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered = value; } }

        [Browsable(false)]
        public AdvanceMath.Vector2D RenderPosOnMap { get { return renderPosOnMap; } set { renderPosOnMap = value; } }

        /// <summary>
        /// Called when the renderable object should be drawn on the map.
        /// </summary>
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // An explored door inside a visited room is not drawn at all.
            if (isExplored && data.isInVisitedRoom)
                return;

            // A local copy is needed because a property cannot be passed by ref.
            var renderPos = RenderPosOnMap;

            ColorF color = ColorF.Green;
            // Alpha is tripled and capped at 1, so a data alpha of 0.2 gives 0.6, and 0.34 or more
            // gives 1.
            color.A = Math.Min(data.color.A * 3, 1f);
            MapRenderHelper.DrawMapRenderable(ref data, ref color, ref renderPos);

            var resultColor = new ColorF(1f, 1f, 1f, Math.Min(data.color.A * 3, 1f));
            mapIcon.Draw(renderPos.X, renderPos.Y, 0f, this.ZAngle, 0.30f, 0.20f, resultColor, ValraVel.TrueEngine.Graphics.BlendingMode.NonPremultiplied);


            // The light ring reuses the green color with only its alpha replaced.
            color.A = data.lightRingAlpha;
            MapRenderHelper.DrawMapRenderable(color, renderPos, data.lightRingRadius);
        }

        [Browsable(false)]
        public string Description
        {
            get { return (string)(isExplored ? descExplored : descUnexplored); }
        }

        [Browsable(false)]
        public MapRenderableObjectInfo Info
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool ShouldBeVisibleOnMap
        {
            // This getter has side effects: it may set isExplored and
            // Info.RenderedIfRoomIsNotVisited. Once isExplored is true, it returns true before the
            // custom script is checked.
            get
            {
                // If once explored, always explored :D
                if (isExplored)
                    return true;

                // This remains to be false until you complete this room.
                isExplored = ProfileManager.CurrentProfile.IsLevelReached(TargetLevelName);

                // Check whether the room that leads to this door has been entered; if so, the icon is also rendered when its own room is not visited.
                if (isExplored && !string.IsNullOrEmpty(this.MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered))
                {
                    if (ProfileManager.CurrentProfile.IsLevelReached(this.MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered))
                    {
                        // This flag is only ever set to true here, and later calls never clear it.
                        this.Info.RenderedIfRoomIsNotVisited = true;
                    }
                }

                // With no script content the icon is visible; otherwise the script's bool result
                // decides.
                if (!this.CustomVisiblityScript.HasContent)
                    return true;

                return this.CustomVisiblityScript.GetValue<bool>();
            }
        }
    }
}
