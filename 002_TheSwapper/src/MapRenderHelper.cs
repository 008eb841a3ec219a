/*
 * Builds and draws the map as three vertex batches: room fills, outlines and doors; obstacle
 * fills; and a starfield background that covers the area outside the world edges. Init loads the
 * textures and the shared static shaders, then creates two instances, one for the HUD map and one
 * for the world-space map. GenerateMapGeometry refills both instances' arrays from the world's map
 * draw list, filtered by the levels the current profile has reached, and queues an upload as a
 * pre-render task. GenerateMapGeometryObstacle refreshes only the obstacles. Init must run before
 * any other static call, and Draw renders nothing until the first upload has baked the batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheSwapper {
	/// <summary>
	/// Data for rendering the mapVBO if there are changes. 
	/// </summary>
	public class MapRenderHelper {
		const string STR_SHADER_NAME = "map";
		const string STR_SHADER_NAME_BG = "map_bg";
		const string STR_SHADER_NAME_OBSTACLE = "map_obstacle";

		const string STR_TEXTURE_NAME_BG = "sky_stars1";
		const string STR_TEXTURE_NAME_STRIPES_SIDEWAYS = "stripes_sideways";

		/// <summary>
		/// Only the HUD instance draws the background; the world-space instance skips it.
		/// </summary>
		static MapRenderHelper hudMapRenderHelper;
		static MapRenderHelper worldSpaceMapRenderHelper;

		static TE.ITexture texBG;
		static TE.ITexture texStripesSideways;

		#region MAP
		static TE.ILinkedShader shdMap;

		readonly TE.IModelRenderBatch mapRenderBatch;
		/// <summary>
		/// Each rebuild writes into this array without a bounds check. If the fills, lines and
		/// doors together exceed 65535 vertices, the rebuild throws an IndexOutOfRangeException.
		/// </summary>
		readonly TE.VertexPositionTexcoordNormalScale[] mapVertices;
		/// <summary>
		/// The number of vertices written in the current rebuild. Each generation resets it to zero
		/// and passes it through each line-generation call.
		/// </summary>
		int mapVerticeCount;
		/// <summary>
		/// The pre-render task sets this after the first Bake. Later uploads go through
		/// UpdateVertices instead.
		/// </summary>
		bool isUploaded;
		#endregion

		#region OBSTACLE
		static TE.ILinkedShader shdObstacle;

		readonly TE.IModelRenderBatch mapObstacleRenderBatch;
		readonly TE.VertexPositionTexcoordNormalScale[] mapObstacleVertices;
		int mapObstacleVerticeCount;
		bool isObstacleUploaded;
		#endregion

		#region BG
		static TE.ILinkedShader shdBG;

		readonly TE.IModelRenderBatch mapBGRenderBatch;
		readonly TE.VertexPositionTexcoordNormalScale[] mapBGVertices;
		int mapBGVerticeCount;
		bool isBGUploaded;
		#endregion

		/// <summary>
		/// Delta time accumulated across draws. It drives the slow rotation of the background.
		/// </summary>
		float time;

		public MapRenderHelper() {
			if (mapRenderBatch == null) {
				mapRenderBatch = TE.GraphicsManager.Core.CreateModelRenderBatch(true);
				mapVertices = new TE.VertexPositionTexcoordNormalScale[65535];

				mapObstacleRenderBatch = TE.GraphicsManager.Core.CreateModelRenderBatch(true);
				mapObstacleVertices = new TE.VertexPositionTexcoordNormalScale[4096];

				mapBGRenderBatch = TE.GraphicsManager.Core.CreateModelRenderBatch(true);
				mapBGVertices = new TE.VertexPositionTexcoordNormalScale[2048];

				// This queues the first upload, which bakes the still-zeroed arrays. Later
				// generations then update the batches in place.
				UploadVBO();
			}
		}

		void GenerateMapGeometryPrivate(TE.ColorF color, float edgeWidth, int currentRoomId) {
			int loopCount;
			var obstacleFillColor = new AdvanceMath.Vector3D(
				TE.ColorF.DodgerBlue.R,
				TE.ColorF.DodgerBlue.G,
				TE.ColorF.DodgerBlue.B);
			var obstacleFillAlpha = new AdvanceMath.Vector3D(
				1f,
				0f,
				0f);

			// A negative room id skips generation entirely but still queues an upload, which
			// re-sends whatever the arrays already hold.
			if (currentRoomId > -1) {

				mapVerticeCount = 0;
				mapObstacleVerticeCount = 0;
				mapBGVerticeCount = 0;

				var colornew = color;
				// The fill uses 16% of the given alpha. The current room keeps that value and
				// other rooms get half of it, so an alpha of 1 gives 0.16 versus 0.08.
				colornew.A = colornew.A * 0.16f;

				//Clear elements
				if (mapVertices.Length > 0) {
					// The whole array is cleared because uploads send its full Length, not the
					// count. Without this, leftover vertices from a larger earlier rebuild would
					// still be drawn.
					Array.Clear(mapVertices, 0, mapVertices.Length);
				}
				if (mapObstacleVertices.Length > 0) {
					Array.Clear(mapObstacleVertices, 0, mapObstacleVertices.Length);
				}
				if (mapBGVertices.Length > 0) {
					Array.Clear(mapBGVertices, 0, mapBGVertices.Length);
				}

				var mapDrawList = TE.WorldManager.GetMapDrawList();
				loopCount = mapDrawList.Count;

				//Generate all room geometry
				for (var k = 0; k < loopCount; k++) {
					// A room counts as current when its index in the draw list equals
					// currentRoomId.
					var isInCurrentRoom = k == currentRoomId;

					var currentRoomRenderData = mapDrawList[k];

					var roomKey = currentRoomRenderData.RoomKey;

					//Is it drawn at all
					if(currentRoomRenderData.VisibleInMap && TE.ProfileManager.CurrentProfile.IsLevelReached(roomKey)) {
						var currentRoomPoly = currentRoomRenderData.Poly;
						var extraPolys = currentRoomRenderData.Extrapolys;

						var currentRoomColor = color;
						// Outline alpha is 85% of the given alpha in the current room and 40%
						// elsewhere. For example, an alpha of 1 gives 0.85 versus 0.4.
						currentRoomColor.A = currentRoomColor.A * (isInCurrentRoom ? 0.85f : 0.4f);

						var currentRoomShadedColor = colornew;
						currentRoomShadedColor.A = currentRoomShadedColor.A * (isInCurrentRoom ? 1f : 0.5f);
						var currentRoomShadedRgb = new AdvanceMath.Vector3D(
							currentRoomShadedColor.R, currentRoomShadedColor.G, currentRoomShadedColor.B);
						var currentRoomShadedAlpha = new AdvanceMath.Vector3D(
							currentRoomShadedColor.A, 0, 0);

						var displaceVec = new AdvanceMath.Vector2D(isInCurrentRoom ? 0.15f : 0, 0);

						//Generate Color Fill
						foreach (var polyPart in currentRoomRenderData.ColorFillPolygons) {
							for (var v = 0; v < polyPart.Length; v++) {
								// Fill parts are copied vertex by vertex and later drawn as
								// triangles, so each part must already be a triangle list.
								mapVertices[mapVerticeCount++] = new TE.VertexPositionTexcoordNormalScale(polyPart[v].ToVector3D(), currentRoomShadedRgb, currentRoomShadedAlpha);
							}
						}
						//Generate Room Poly Line vertexes
						if (currentRoomPoly != null) {
							// The line generator returns the advanced vertex count, and that count
							// must be stored before the next writer appends.
							mapVerticeCount =
								TE.LineRenderHelper.GenerateLineTriangleVertices(
														mapVerticeCount, currentRoomPoly, mapVertices, edgeWidth, currentRoomColor, displaceVec);
						}

						//Generate Extra Polys Line vertexes
						var extraPolyCount = extraPolys.Count;
						for (var j = 0; j < extraPolyCount; j++) {
							var extraPoly = extraPolys[j];
							var extraPolyVertices = extraPoly.Poly;
							// An extra poly is outlined if it is flagged as visible from other
							// rooms, or if this is the current room.
							if ((extraPoly.VisibleIfPlayerNotInSameRoom || isInCurrentRoom)) {
								mapVerticeCount =
									TE.LineRenderHelper.GenerateLineTriangleVertices(
										mapVerticeCount, extraPolyVertices, mapVertices, edgeWidth, currentRoomColor, displaceVec);
							}
						}

						//Obstacles
						foreach (var currentObstacle in currentRoomRenderData.Obstacles) {
							// Obstacle fills go into their own batch, with a fixed DodgerBlue
							// colour and alpha 1.
							if (currentObstacle.ProgressBasedVisibility) {
								var obstaclePolyParts = currentObstacle.ColorFillPolygonVerts;

								//Draw
								foreach (var item in obstaclePolyParts) {
									for (var v = 0; v < item.Length; v++) {
										mapObstacleVertices[mapObstacleVerticeCount++] = new TE.VertexPositionTexcoordNormalScale(item[v].ToVector3D(),
										obstacleFillColor,
										obstacleFillAlpha);
									}
								}
							}
						}
						var drawLinks = currentRoomRenderData.DoorLinksRenderList;
						if (drawLinks != null) {
							var doorCount = drawLinks.Length;
							for (var j = 0; j < doorCount; j++) {
								var door = drawLinks[j];
								if (door != null) {
									TE.ColorF curDoorCol;
									// A door leading to a reached level is pale blue with no
									// displacement. A door to an unreached level is green with
									// displacement 0.5.
									if (TE.ProfileManager.CurrentProfile.IsLevelReached(door.otherLevelName)) {
										curDoorCol = new TE.ColorF(0.4f, 0.7f, 1f, 0.5f);
										displaceVec.X = 0f;

										// Connector lines between the two rooms' doors come only
										// from the room whose key sorts after the other level's
										// name. When both rooms list the door, only one side draws
										// them.
										if (currentRoomRenderData.RoomKey.CompareTo(door.otherLevelName) > 0) {
											var upperPosStart = door.ownUpperRenderPosition;
											var upperPosEnd = door.otherUpperRenderPosition;
											mapVerticeCount =
												TE.LineRenderHelper.GenerateLineTriangleVertices(mapVerticeCount,
																									mapVertices,
																									upperPosStart.X, upperPosStart.Y,
																									upperPosEnd.X, upperPosEnd.Y,
																									1f,
																									curDoorCol, displaceVec);
											var lowerPosStart = door.ownLowerRenderPosition;
											var lowerPosEnd = door.otherLowerRenderPosition;
											mapVerticeCount =
												TE.LineRenderHelper.GenerateLineTriangleVertices(mapVerticeCount,
																									mapVertices,
																									lowerPosStart.X, lowerPosStart.Y,
																									lowerPosEnd.X, lowerPosEnd.Y,
																									1f,
																									curDoorCol, displaceVec);

										}
									} else {
										curDoorCol = new TE.ColorF(0f, 1f, 0.2509804f, color.A* 0.85f);
										displaceVec.X = 0.5f;
									}
									var doorPosStart = door.ownUpperRenderPosition;
									var doorPosEnd = door.ownLowerRenderPosition;
									// The door's own segment, from its upper to its lower render
									// position, is drawn at alpha 0.8 and width 2 in both
									// branches.
									curDoorCol.A = 0.8f;
									mapVerticeCount =
										TE.LineRenderHelper.GenerateLineTriangleVertices(mapVerticeCount,
																							mapVertices,
																							doorPosStart.X, doorPosStart.Y,
																							doorPosEnd.X, doorPosEnd.Y,
																							2f,
																							curDoorCol, displaceVec);
								}
							}
						}
					}
				}
				//Generate BG from map edges
				{
					// A world edge is kept unless it has a visibility script that evaluates to
					// false.
					var mapBgSurfaceEdgeObjs = GetBgEdges();
					//Render odd-looking corners
					foreach (var edgeObj in mapBgSurfaceEdgeObjs) {
						var displaceVec = new AdvanceMath.Vector2D(0f, 0f);
						// World edges are outlined at alpha 0.2 with no displacement.
						color.A = 0.2f;
						mapVerticeCount =
							TE.LineRenderHelper.GenerateLineTriangleVertices(
							mapVerticeCount, edgeObj.Poly, mapVertices, edgeWidth, color, displaceVec);
					}

					{
						//Create a background polygon from subtracting map edge data
						var toSpace = 100000f;
						// This square is 200000 units wide, so the edges are cut from an area far
						// larger than any map view.
						var fullScreenPolygon = new[] {
							new AdvanceMath.Vector2D(-toSpace,-toSpace),
							new AdvanceMath.Vector2D(toSpace, -toSpace),
							new AdvanceMath.Vector2D(toSpace, toSpace),
							new AdvanceMath.Vector2D(-toSpace, toSpace),
						};
						var finalPolys = TE.PolygonMath.CombinePolygons(
							fullScreenPolygon, mapBgSurfaceEdgeObjs, "MapRenderHelper Map BG");

						//Generate all room geometry
						foreach (var poly in finalPolys) {
							loopCount = poly.Length;
							for (var v = 0; v < loopCount; v++) {
								var vertex = poly[v].ToVector3D();
								// The result is copied straight in and drawn as triangles. The
								// position is also passed as the second vector, and the third
								// vector is zero.
								mapBGVertices[mapBGVerticeCount++] = new TE.VertexPositionTexcoordNormalScale(vertex, vertex, default(AdvanceMath.Vector3D));
							}
						}
					}
				}
			}
			// The upload is queued whether or not any geometry was generated.
			UploadVBO();
		}

		void GenerateMapGeometryObstaclePrivate() {
			// This rebuild touches only the obstacle array, so room, door and background vertices
			// keep their last values.
			mapObstacleVerticeCount = 0;

			int loopCount;

			//Clear elements
			Array.Clear(mapObstacleVertices, 0, mapObstacleVertices.Length);

			var mapDrawList = TE.WorldManager.GetMapDrawList();
			var obstacleFillColor = new AdvanceMath.Vector3D(
				TE.ColorF.DodgerBlue.R,
				TE.ColorF.DodgerBlue.G,
				TE.ColorF.DodgerBlue.B);
			var obstacleFillAlpha = new AdvanceMath.Vector3D(
				1f,
				0f,
				0f);
			//Generate all room geometry
			{
				loopCount = mapDrawList.Count;

				for (var k = 0; k < loopCount; k++) {
					var currentRoomRenderData = mapDrawList[k];

					var roomKey = currentRoomRenderData.RoomKey;

					//Is it drawn at all
					if (currentRoomRenderData.VisibleInMap && TE.ProfileManager.CurrentProfile.IsLevelReached(roomKey)) {
						//Obstacles
						foreach (var currentObstacle in currentRoomRenderData.Obstacles) {
							if (currentObstacle.ProgressBasedVisibility) {
								var obstaclePolyParts = currentObstacle.ColorFillPolygonVerts;

								//Draw
								foreach (var item in obstaclePolyParts) {
									for (var v = 0; v < item.Length; v++) {
										mapObstacleVertices[mapObstacleVerticeCount++] = new TE.VertexPositionTexcoordNormalScale(item[v].ToVector3D(), obstacleFillColor, obstacleFillAlpha);
									}
								}
							}
						}
					}
				}
			}
			// Only the obstacle upload is queued here.
			UploadObstacleVBO();
		}

		void DrawPrivate(float masterAlpha, float sineAlpha, AdvanceMath.Vector3D offset, float deltaTime, bool drawBG) {
			// Both flags are set by the first pre-render upload. The obstacle batch's own flag is
			// not checked.
			if (isUploaded && isBGUploaded) {
				TE.OpenGL.GL_StateMachine.ColorMaterial = false;

				//Draw BG
				if (drawBG) {
					var rotY = offset.Z;
					// The Z value taken before scaling becomes the background rotation angle.
					// After scaling, for example, an X of 1600 becomes 1600 × 0.0007421875 =
					// 1.1875 as the scroll amount.
					offset *= 0.0007421875f;
					time += deltaTime;
					// When time reaches 25, slowTime has advanced by 1 radian. The scaled Z shifts
					// the phase.
					var slowTime = time * 0.04f + offset.Z;
					shdBG.Enable();
					shdBG.SetParameter(10, offset.X, offset.Y);
					// Two sine/cosine pairs are sent as rotMatrix: one for the time-driven
					// rotation and one for the offset angle.
					shdBG.SetParameter(11, (float)Math.Sin(slowTime), (float)Math.Cos(slowTime), (float)Math.Sin(rotY), (float)Math.Cos(rotY));
					shdBG.SetParameter(
						0, texBG);
					// The background is drawn at a third of the master alpha.
					shdBG.SetParameter(1, masterAlpha * 0.33f);
					mapBGRenderBatch.Bind();
					mapBGRenderBatch.Draw(TE.BeginModeEnum.Triangles);
				}

				//Draw Map
				shdMap.Enable();
				shdMap.SetParameter(0, masterAlpha);
				shdMap.SetParameter(1, sineAlpha);
				mapRenderBatch.Bind();
				mapRenderBatch.Draw(TE.BeginModeEnum.Triangles);

				shdObstacle.Enable();
				shdObstacle.SetParameter(10, masterAlpha);
				shdObstacle.SetParameter(11, sineAlpha);
				shdObstacle.SetParameter(0, texStripesSideways);
				mapObstacleRenderBatch.Bind();
				mapObstacleRenderBatch.Draw(TE.BeginModeEnum.Triangles);
				shdObstacle.Disable();
			}
		}

		void UploadVBO() {
			// The upload is deferred to a pre-render task. The closure reads the arrays when the
			// task runs, so it sends whatever the latest rebuild left in them.
			TE.GraphicsManager.Renderer.AddPreRenderTask(new TE.PreRenderTask(
				delegate {
					mapRenderBatch.Bind();
					if (!isUploaded) {
						mapRenderBatch.Bake(false, mapVertices);
						isUploaded = true;
					} else {
						// The full array length is sent, not the vertex count, which is why
						// generation clears the array first.
						mapRenderBatch.UpdateVertices(mapVertices, mapVertices.Length);
					}

					// This queues a further task rather than uploading the obstacles inline.
					UploadObstacleVBO();

					mapBGRenderBatch.Bind();
					if (!isBGUploaded) {
						mapBGRenderBatch.Bake(false, mapBGVertices);
						isBGUploaded = true;
					} else {
						mapBGRenderBatch.UpdateVertices(mapBGVertices, mapBGVertices.Length);
					}
				}));
		}

		void UploadObstacleVBO() {
			TE.GraphicsManager.Renderer.AddPreRenderTask(new TE.PreRenderTask(
				delegate {
					mapObstacleRenderBatch.Bind();
					if (!isObstacleUploaded) {
						mapObstacleRenderBatch.Bake(false, mapObstacleVertices);
						isObstacleUploaded = true;
					} else {
						mapObstacleRenderBatch.UpdateVertices(mapObstacleVertices, mapObstacleVertices.Length);
					}
				}));
		}

		static IEnumerable<TE.MapRoom.ExtraPoly> GetBgEdges() {
			return TE.WorldManager.GetMapWorldEdgeList()
									.Where(edgeObj => !edgeObj.CustomMapVisibilityScript.HasContent || edgeObj.CustomMapVisibilityScript.GetValue<bool>());
		}

		/// <summary>
		/// Init must be called before any other static member. Calling it again disposes and
		/// recreates the shaders and replaces both instances.
		/// </summary>
		public static void Init() {
			texBG = TE.GraphicsManager.GetTexture(STR_TEXTURE_NAME_BG);
			texStripesSideways = TE.GraphicsManager.GetTexture(STR_TEXTURE_NAME_STRIPES_SIDEWAYS);

			InitShaders();

			hudMapRenderHelper = new MapRenderHelper();
			worldSpaceMapRenderHelper = new MapRenderHelper();
		}

		public static void GenerateMapGeometry(TE.ColorF color, float edgeWidth, int currentRoomId) {
			var profID = TE.DebugTimer.StartMeasure("Map geometry generation.");

			// Widths are normalised to a 1600-pixel-wide window. At a width of 800 the ratio is 2,
			// so an edge width of 1.5 becomes 3 on the HUD map and 6 in world space.
			var scaleRatio = 1600f / TE.Globals.RenderWindow.Width;
			hudMapRenderHelper.GenerateMapGeometryPrivate(color, edgeWidth * scaleRatio, currentRoomId);
			worldSpaceMapRenderHelper.GenerateMapGeometryPrivate(color, edgeWidth * scaleRatio * 2, currentRoomId);

			TE.DebugTimer.FinishMeasure(profID);
		}

		public static void GenerateMapGeometryObstacle() {
			hudMapRenderHelper.GenerateMapGeometryObstaclePrivate();
			worldSpaceMapRenderHelper.GenerateMapGeometryObstaclePrivate();
		}

		public static void Draw(float masterAlpha, float sineAlpha, AdvanceMath.Vector3D offset, float deltaTime, bool drawHudMap) {
			// Only the HUD map draws the starfield background.
			if (drawHudMap)
				hudMapRenderHelper.DrawPrivate(masterAlpha, sineAlpha, offset, deltaTime, true);
			else
				worldSpaceMapRenderHelper.DrawPrivate(masterAlpha, sineAlpha, offset, deltaTime, false);
		}

		static void InitShaders() {
			// Disposing the existing shaders first lets Init run more than once.
			if (shdMap != null) shdMap.Dispose();
			if (shdObstacle != null) shdObstacle.Dispose();
			if (shdBG != null) shdBG.Dispose();

			var vs = TE.ShaderManager.GetVertShader(STR_SHADER_NAME);
			var ps = TE.ShaderManager.GetFragShader(STR_SHADER_NAME);

			shdMap = TE.ShaderManager.Core.CreateLinkedShader(vs, ps);
			// These slot numbers must match the indices that DrawPrivate passes to SetParameter.
			shdMap.StoreParameterHandle(0, "masterAlpha");
			shdMap.StoreParameterHandle(1, "sineAlpha");

			vs = TE.ShaderManager.GetVertShader(STR_SHADER_NAME_OBSTACLE);
			ps = TE.ShaderManager.GetFragShader(STR_SHADER_NAME_OBSTACLE);

			shdObstacle = TE.ShaderManager.Core.CreateLinkedShader(vs, ps);
			shdObstacle.StoreParameterHandle(10, "masterAlpha");
			shdObstacle.StoreParameterHandle(11, "sineAlpha");
			shdObstacle.StoreParameterHandle(0, "texture");

			vs = TE.ShaderManager.GetVertShader(STR_SHADER_NAME_BG);
			ps = TE.ShaderManager.GetFragShader(STR_SHADER_NAME_BG);

			shdBG = TE.ShaderManager.Core.CreateLinkedShader(vs, ps);
			shdBG.StoreParameterHandle(10, "scrollPos");
			shdBG.StoreParameterHandle(11, "rotMatrix");
			shdBG.StoreParameterHandle(0, "texture");
			shdBG.StoreParameterHandle(1, "masterAlpha");
		}
	}
}
