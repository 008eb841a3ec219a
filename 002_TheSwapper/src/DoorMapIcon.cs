/*
 * Shows a door to another level as an icon on the map screen. ShouldBeVisibleOnMap sets isExplored
 * once the current profile has reached TargetLevelName, and may also set
 * Info.RenderedIfRoomIsNotVisited. DrawOnMap draws an edge arrow, the icon and a light ring, but
 * draws nothing for an explored door seen from a visited room. Description picks one of two
 * translated strings based on the same isExplored flag.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using TE;

#endregion

namespace TheSwapper
{
    [Editable( "DoorMapIcon", UserAddable = false, IsNotSerialized = true )]
    [Obfuscation( Feature = "properties renaming" )]
    public class DoorMapIcon : Entity, IDoorMapIcon, IMapRenderableObject
    {
        [FieldStaticInit( "map_dooricon" )]
        private static ITexture texMapIcon;
        [FieldStaticInit( "map_door_explored" )]
        private static TranslatedString strMapDescriptionExplored;
        [FieldStaticInit( "map_door_unexplored" )]
        private static TranslatedString strMapDescriptionUnexplored;

        /// <summary>
        /// Once this is true it stays true: ShouldBeVisibleOnMap returns early without checking
        /// again, so the profile is only queried while the door is unexplored.
        /// </summary>
        public bool isExplored;

        public string TargetLevelName { get; set; }
        public DynamicValue CustomVisiblityScript { get; set; }
        public string MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered { get; set; }

        public DoorMapIcon()
        {
            // hud
            Info = new MapRenderableObjectInfo();
            Info.Magnet = new Magnet();
        }

        #region IMapRenderableObject members

        [Browsable( false )]
        public Vector2D RenderPosOnMap { get; set; }

        public void DrawOnMap( ref MapRenderableObjectRenderData data )
        {
            // special rendering check: Only render the icon if its not yet explored
            if( isExplored && data.isInVisitedRoom )
                return;

            float alpha = data.color.A;

            Vector2D pos = RenderPosOnMap;

            var color = ColorF.Green;
            // The map alpha is tripled and capped at 1, so an alpha of 0.2 gives 0.6 and any alpha
            // of about 0.33 or more is fully opaque. pos is passed by ref, so the icon and ring
            // are drawn wherever that call leaves it.
            color.A = Math.Min( alpha * 3, 1.0f );
            MapRenderer.DrawMapEdgeArrowIfNeeded( ref data, ref color, ref pos );

            // the actual icon
            var iconColor = new ColorF( 1, 1, 1, Math.Min( alpha * 3, 1.0f ) );
            texMapIcon.Draw( pos.X, pos.Y, 0, ZAngle, 0.3f, 0.2f, iconColor, BlendingMode.Default );

            // light ring
            color.A = data.lightRingAlpha;
            // The ring reuses the green colour but replaces the tripled alpha with the ring alpha
            // supplied by the renderer.
            MapRenderer.DrawLightRing( color, pos, data.lightRingRadius );
        }

        [Browsable( false )]
        public string Description { get { return isExplored ? strMapDescriptionExplored : strMapDescriptionUnexplored; } }

        [Browsable( false )]
        public MapRenderableObjectInfo Info { get; set; }

        [Browsable( false )]
        public bool ShouldBeVisibleOnMap
        {
            get
            {
                if( isExplored )
                    return true;

                // only generally visible if parent room is visible as well
                isExplored = ProfileManager.CurrentProfile.IsLevelReached( TargetLevelName );

                // make target level visible if own room is not entered but a specific one was anyways
                if( isExplored && !string.IsNullOrEmpty( MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered ) &&
                    ProfileManager.CurrentProfile.IsLevelReached( MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered ) )
                    Info.RenderedIfRoomIsNotVisited = true;

                // if property was specified, use that property
                var script = CustomVisiblityScript;
                // With no script, the door counts as visible even if the target level has not been
                // reached. With a script, the script's bool decides visibility for unexplored
                // doors.
                if( !script.HasContent )
                    return true;

                return script.GetValue<bool>();
            }
        }
        #endregion
    }

}
