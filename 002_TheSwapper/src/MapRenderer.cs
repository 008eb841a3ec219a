/*
 * Static helpers that draw the world map and report what lies under a map position. Update
 * advances the shared animation state: two sine generators, an expanding light ring and a rotating
 * symbol angle. RenderMap copies that state into the per-call render data, then each room in
 * WorldManager's map draw list draws itself with it. DrawMapEdgeArrowIfNeeded keeps positions
 * inside optional bounds and points an arrow at what was clamped away. GetOverlappedRoomName and
 * GetOverlappedItem hit-test a map position against room polygons, renderable objects and
 * obstacles.
 */
using System;
using AdvanceMath;
using System.Collections.Generic;
using System.Linq;
using TE;

namespace TheSwapper
{
	public static class MapRenderer
	{
		const float LIGHTRING_SCALE_MULT = 0.75f;

		private static readonly ITextStyle font = Program.Assets.fontDefault;
		private static readonly ITexture texPlayerIndicatorGlow = GraphicsManager.GetTexture( "map_you_are_here_glow" );
		private static readonly ITexture texPlayerIndicatorRing = GraphicsManager.GetTexture( "map_you_are_here_ring" );
		private static readonly ITexture texLightRing = GraphicsManager.GetTexture( "map_light_ring" );
		private static readonly SineWaveGenerator sine = new SineWaveGenerator();
		private static readonly SineWaveGenerator sine2 = new SineWaveGenerator();
		private static readonly string strUnknownArea = TranslationManager.Get( "pda_unknownarea" );

		/// <summary>
		/// Animation state written only by Update and read by RenderMap.
		/// </summary>
		static float lightRingRadius;
		static float lightRingAlpha;
		static float mapSymbolAngle;

		/// <summary>
		/// Returns a new vector on each call; its X and Y equal the centre used in
		/// DrawMapEdgeArrowIfNeeded.
		/// </summary>
		public static AdvanceMath.Vector3D MapCenterOffset { get { return new AdvanceMath.Vector3D( 640, 360, 0 ); } }

		public static void RenderMap( ColorF color, ColorF textColor, float masterAlpha,
			float playerAlpha, Vector3D playerPos, Vector3D offset, int currentRoomId, float mapAngle,
			MapRenderableObjectType visibleObjectTypes, float hoveredObjScaleMultiplier, IMapRenderableObject hoveredObj,
			Bounds mapBounds, float deltatime )
		{
			// Convenience overload: always draws the HUD map, uses indicator scale 1 and enables
			// bounds only when mapBounds is not null.
			RenderMap( color, textColor, masterAlpha,
			playerAlpha, playerPos, offset, currentRoomId, mapAngle,
			visibleObjectTypes, hoveredObjScaleMultiplier, hoveredObj,
			true,
			new MapRenderableObjectRenderData{
				playerIndicatorScale = 1,
				mapRenderBounds = mapBounds,
				useBounds = mapBounds != null,
				deltaTime = deltatime,
			} );

		}

		public static void RenderMap( ColorF color, ColorF textColor, float masterAlpha,
			float playerAlpha, Vector3D playerPos, Vector3D offset, int currentRoomId, float mapAngle,
			MapRenderableObjectType visibleObjectTypes, float hoveredObjScaleMultiplier, IMapRenderableObject hoveredObj,
			bool drawHudMap, MapRenderableObjectRenderData data )
		{
			// A negative room id draws only the unknown-area text, centred on screen.
			if ( currentRoomId > -1 )
			{
				// The translation and rotation stay pushed for every room and for the player
				// indicator, and are popped at the end.
				GraphicsManager.Core.PushMatrix();
				GraphicsManager.Core.Translate( offset );

				GraphicsManager.Core.RotateZ( mapAngle );


				List<MapRoomRenderData> mapDrawList = WorldManager.GetMapDrawList();

				// Applying masterAlpha before building c2 lets the fill inherit it, so fill alpha
				// is 16% of the faded line alpha.
				color.A *= masterAlpha;
				ColorF c2 = new ColorF( color.R, color.G, color.B, color.A * 0.16f );


				data.offset = offset;
				data.mapAngle = mapAngle;
				data.renderingTeleportsOnly = visibleObjectTypes == MapRenderableObjectType.Teleport;
				// Shared animation values are copied into data once per call, so every room sees
				// the same frame.
				data.sineValue = sine2.Value;
				data.lightRingRadius = lightRingRadius;
				data.lightRingAlpha = lightRingAlpha * masterAlpha;
				data.mapSymbolAngle = mapSymbolAngle;

				Vector3D offsetRotated = offset;
				offsetRotated.RotateZ( mapAngle );
				// The offset is rotated like the map, and its Z slot carries the map angle in
				// radians for MapRenderHelper.Draw.
				offsetRotated.Z = Matf.ToRadians( mapAngle );
				MapRenderHelper.Draw( masterAlpha, data.sineValue, offsetRotated, data.deltaTime, drawHudMap );


				//Draw mapRooms and their overlays and objects
				int count = mapDrawList.Count;
				for ( int i = 0; i < count; i++ )
				{
					bool isCurrentRoom = i == currentRoomId;
					ColorF c = color;
					// The current room pulses with the sine at 0.85 plus 0.15 times its value;
					// other rooms use 0.4 of the alpha. The fill stays at full for the current
					// room and is halved for others. data is reused, so these fields are set again
					// for each room.
					c.A *= isCurrentRoom ? 0.85f + 0.15f * sine.Value : 0.4f;
					data.color = c;
					c = c2;
					c.A *= isCurrentRoom ? 1 : 0.5f;
					data.colorFill = c;
					data.isCurrentRoom = isCurrentRoom;
					MapRoomRenderData mapRoom = mapDrawList[ i ];
					mapRoom.Draw( data, isCurrentRoom, visibleObjectTypes, hoveredObjScaleMultiplier, hoveredObj );
				}


				//Draw player indicator
				ColorF c1 = new ColorF( 1, 0, 0, ( 0.5f + 0.5f * sine.Value ) * masterAlpha );
				ColorF c3 = new ColorF( 1, 1, 1, c1.A );
				// Glow scale is 2 plus the sine times the indicator scale; the ring uses a fixed
				// 0.14 times that scale. Both share the pulsing alpha.
				float scaleMult = 2 + 1 * sine.Value * data.playerIndicatorScale;
				texPlayerIndicatorGlow.Draw( playerPos.X, playerPos.Y, playerPos.Z, 0, scaleMult, scaleMult, c1, BlendingMode.Additive );
				scaleMult = ( 0.14f ) * data.playerIndicatorScale;
				texPlayerIndicatorRing.Draw( playerPos.X, playerPos.Y, playerPos.Z, 0, scaleMult, scaleMult, c3, BlendingMode.Additive );

				GraphicsManager.Core.PopMatrix();
			}
			else
			{
				ColorF c = textColor;
				c.A *= masterAlpha;
				float scale = 0.6f;
				font.DrawString( strUnknownArea, Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y * 0.5f, 0, c, scale, scale, 0.0f, TextAlignment.Center );
			}
		}

		public static void DrawMapEdgeArrowIfNeeded( ref MapRenderableObjectRenderData data, ref ColorF color, ref Vector2D pos )
		{
			// The centre is (640, 360), the same as MapCenterOffset.
			Vector2D center = new Vector2D( 720 - 80, 360f );

			// Without bounds, pos is left alone and no arrow is drawn.
			if ( data.useBounds )
			{
				Vector2D origAbsPos = pos;

				float mapAngleRad = Matf.ToRadians( data.mapAngle );
				Vector2D offsetVector = data.offset.ToVector2D();

				//clamp pos inside Bounds bounds
				pos.Rotate( -mapAngleRad );
				// pos is turned back into the unrotated map frame so the bounds are tested there,
				// then rotated forward again. The caller sees the clamped pos through ref.
				bool isInsideBounds = data.mapRenderBounds.ClampInsideIfNeeded( ref pos );
				pos.Rotate( mapAngleRad );

				//draw arrow to show where object is if it's outside of bounds
				if ( !isInsideBounds )
				{
					float scale = 0.5f;
					float maxAlpha = 6000f;
					ColorF c = color;
					// Arrow alpha grows with the squared distance the clamp moved the point and
					// saturates at 6000, about 77 units: a 50-unit move gives 2500 / 6000, about
					// 0.42.
					c.A *= Math.Min( ( pos - origAbsPos ).MagnitudeSq, maxAlpha ) / maxAlpha;

					// The original position is taken into screen space relative to the centre to
					// get the arrow direction. Its angle is negated and offset by 90 degrees for
					// the draw call.
					origAbsPos.Rotate( -mapAngleRad );
					origAbsPos += offsetVector;
					origAbsPos -= center;
					origAbsPos.Rotate( mapAngleRad );

					float angleFromCenter = -Matf.ToDegrees( origAbsPos.Angle ) + 90;

					// The arrow sits 30 units back from the clamped point along that direction.
					origAbsPos.Magnitude = 30;
					Vector2D renderPos = pos - origAbsPos;

					PdaHud.texPdaMapEdgeArrow.Draw( renderPos.X, renderPos.Y, 0, angleFromCenter, scale, scale, c, BlendingMode.Additive );
				}
			}
		}

		public static void DrawLightRing( ColorF color, Vector2D pos, float radius )
		{
			texLightRing.Draw( pos.X, pos.Y, 0, 0, radius * LIGHTRING_SCALE_MULT, radius * LIGHTRING_SCALE_MULT, color, BlendingMode.Additive );
		}

		/// <summary>
		/// A room matches when its main polygon, or any non-subtracted extra polygon, has at least
		/// three points and contains the position, edges included. The method returns the room's
		/// RoomKey and index, or null and -1 when none match.
		/// </summary>
		public static string GetOverlappedRoomName( Vector2D positionOnMap, out int overlappedRoomId )
		{
			List<MapRoomRenderData> mapDrawList = WorldManager.GetMapDrawList();
			int id = -1;
			for ( int i = mapDrawList.Count, j = 0; j < i; j++ )
			{
				MapRoomRenderData mapRoom = mapDrawList[ j ];
				Vector2D[] poly = mapRoom.Poly;
				if ( poly.Length > 2 && PolygonMath.ContainsInclusive( poly, ref positionOnMap ) )
				{
					id = j;
					break;
				}

				for ( int k = 0; k < mapRoom.Extrapolys.Count; k++ )
				{
					MapRoom.ExtraPoly _exPoly = mapRoom.Extrapolys[ k ];
					if ( _exPoly.Substracted ) { continue; }
					Vector2D[] exPoly = _exPoly.Poly;
					if ( exPoly.Length > 2 && PolygonMath.ContainsInclusive( exPoly, ref positionOnMap ) )
					{
						id = j;
						break;
					}
				}
			}
			if ( id > -1 )
			{
				overlappedRoomId = id;
				return mapDrawList[ id ].RoomKey;
			}

			overlappedRoomId = -1;
			return null;
		}

		/// <summary>
		/// Searches every room for the renderable object nearest positionOnMap, within a squared
		/// distance of 150 (about 12.2 units). An object is skipped if its Info marks it
		/// unavailable. Otherwise it counts if its room has been reached, its Info allows rendering
		/// in unvisited rooms, or nonVisitedOK is set.
		/// </summary>
		public static IMapRenderableObject GetOverlappedItem( Vector2D positionOnMap, int overlappedRoomId, bool nonVisitedOK, out string customDescription )
		{
			customDescription = null;
			float minDist = float.MaxValue;
			IMapRenderableObject resultObj = null;
			List<MapRoomRenderData> mapDrawList = WorldManager.GetMapDrawList();
			for ( int i = 0; i < mapDrawList.Count; i++ )
			{
				MapRoomRenderData mapRoom = mapDrawList[ i ];
				bool hasReachedLevel = ProfileManager.CurrentProfile.IsLevelReached( mapRoom.RoomKey );

				int count = mapRoom.RenderableObjects.Count;
				for ( int j = 0; j < count; j++ )
				{
					IMapRenderableObject obj = mapRoom.RenderableObjects[ j ];
					float dist = ( obj.RenderPosOnMap - positionOnMap ).MagnitudeSq;
					if ( dist < 150 && dist < minDist )
					{
						if ( obj.Info == null || !obj.Info.IsNotAvailableOnMap )
						{
							if ( hasReachedLevel || ( obj.Info != null && obj.Info.RenderedIfRoomIsNotVisited ) || nonVisitedOK )
							{
								minDist = dist;
								resultObj = obj;
							}
						}
					}
				}

				//hilight obstacles as well
				if ( resultObj == null || ( resultObj.Info != null && !resultObj.Info.ProgressBasedVisibility ) )
				{
					// After each room, a result that is null, or whose Info is not progress-based,
					// is cleared. The room's progress-visible obstacles under the position, in
					// reached rooms, then supply customDescription. So a non-null return has null
					// Info or ProgressBasedVisibility set.
					resultObj = null;
					count = mapRoom.Obstacles.Count;
					for ( int j = 0; j < count; j++ )
					{
						MapRoom.ObstaclePoly obstacle = mapRoom.Obstacles[ j ];
						if ( obstacle.ProgressBasedVisibility &&
							PolygonMath.ContainsInclusive( obstacle.PolyMapCollision, ref positionOnMap ) &&
							ProfileManager.CurrentProfile.IsLevelReached( mapRoom.RoomKey ) )
						{
							customDescription = obstacle.Description;
							break;
						}
					}
				}

			}
			return resultObj;
		}

		public static void Update( float deltaTime )
		{
			// Both sines advance at six times game time.
			sine.AddToSeed( deltaTime * 6 );
			sine2.AddToSeed( deltaTime * 6 );

			const float MAX_RING_RADIUS = 1.5f;
			// The ring grows by 2 per second and wraps at 1.5, so it repeats every 0.75 s, and its
			// alpha falls from 1 to 0 as it grows. Map symbols turn at 60 degrees per second.
			lightRingRadius += deltaTime * 2.0f;

			if ( lightRingRadius > MAX_RING_RADIUS )
				lightRingRadius -= MAX_RING_RADIUS;

			mapSymbolAngle += 60 * deltaTime;
			lightRingAlpha = 1 - lightRingRadius / MAX_RING_RADIUS;
		}
	}
}
