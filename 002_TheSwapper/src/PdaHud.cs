/*
 * Drives an always-updated HUD entity with three overlays: a scrollable, rotated map of reached
 * rooms, a text-log viewer listing unlocked story logs, and a statue log shown with a glitch
 * effect. Update reads keyboard, mouse and gamepad each frame and decides which overlay is
 * visible. It then fades per-overlay alphas and the overall Alpha, pans the map, and moves the
 * cursor with two MagnetHelpers whose updater callbacks register snap targets; Draw only reads
 * that state and renders it. HudPointToMapOffset and MapOffsetToHudPoint convert between HUD and
 * map space using PlayerPosOnMap, MapAngle and mapScrolledPos. Unlocked log ids come from profile
 * progress keys and stay in sync through OnProgressChanged. textLogTitles is allocated only in
 * GetCopy, so Update and Draw rely on GetCopy having run while the list is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TE;
using AdvanceMath;

using TextAlignment = TE.TextAlignment;
using System.Diagnostics;

namespace TheSwapper
{
	/// <summary>
	/// Implements IProgressChangeListener so OnProgressChanged can add or remove story log ids
	/// while the game runs; everything else is driven by the entity's own Update and Draw.
	/// </summary>
	public class PdaHud : Entity, IProgressChangeListener
	{
		public static readonly ITexture texPdaMapEdgeArrow = GraphicsManager.GetTexture("pda_map_edge_arrow");

		private static readonly ITextStyle font = Program.Assets.fontDefault;
		private static readonly ITexture texPlayerIndicator = GraphicsManager.GetTexture("particle_dodgerblueglow");
		private static readonly ITexture texMouseCursor = GraphicsManager.GetTexture("pda_cursor");
		private static readonly ITexture texMapScrollArrow = GraphicsManager.GetTexture("pda_map_scroll_arrow");
		private static readonly ITexture texTeleportMapIcon = GraphicsManager.GetTexture("map_teleporticon");
		private static readonly ITexture texLogviererScrollbarArrow = GraphicsManager.GetTexture("pda_logviewer_scrollbar_arrow");
		private static readonly ITexture texGlow = GraphicsManager.GetTexture("particle_whiteglow");

		private static readonly string strLogviewerTitle = TranslationManager.Get("pda_textlogstitle");

		/// <summary>
		/// Static, so it is shared by every PdaHud instance. It holds the looping letter-appear
		/// sound while a text log types out and is null otherwise; every place that stops it fades
		/// it out and then sets it back to null.
		/// </summary>
		private static ISoundPlayer sndPlayerCharacterAppear;
		private static readonly ISound sndTextCharacterAppearLoop = SoundManager.Get("hud_letter_appear");
		
		private const    float TEXTLOG_VISIBLE_TESTDATA_LOG_TIME_BETWEEN = 1f;
		public const  string TEXTLOG_TRANSLATION_KEY_BASE               = "";
		/// <summary>
		/// Suffix appended to a log id to form its title translation key; for example id 12 gives
		/// the key "12title", used by GetCopy and OnDisplayedTextLogChanged.
		/// </summary>
		public const  string TEXTLOG_TITLE_TRANSLATION_KEY_BASE         = "title";
		
		/// <summary>
		/// Row height of the log list, used both to place each list entry and to turn a cursor Y
		/// into a row index.
		/// </summary>
		private static readonly float textLogViewerTextYSpacing = 20f;
		/// <summary>
		/// Clamp region for scrolledPosOffset, applied in unrotated map space in Update;
		/// SetMapScrollBounds overwrites its four edges.
		/// </summary>
		private readonly TE.Bounds mapScrollBounds = new TE.Bounds(-1150, -1500, 1450, 550);
		/// <summary>
		/// The panel offsets below are relative to this point; adding it gives HUD coordinates,
		/// e.g. xOffsetL_Left -600 becomes x 40.
		/// </summary>
		private static readonly float xOffsetCenter		= 640;
		private static readonly float yOffsetCenter		= 360;

		/// <summary>
		/// Column edges relative to the centre: the left column spans -600..+280 and the right
		/// column +290..+620, leaving a 10-unit gap between them.
		/// </summary>
		private static readonly float xOffsetL_Left = -600;
		private static readonly float xOffsetR_Left = +280;
		private static readonly float xOffsetL_Right = +290;
		private static readonly float xOffsetR_Right = +620;

		/// <summary>
		/// Row edges relative to the centre. On the left, the upper panel spans -320..+260 and the
		/// lower strip +270..+320; on the right, the upper strip spans -320..-270 and the lower
		/// panel -260..+320.
		/// </summary>
		private static readonly float yOffsetL = 320;
		private static readonly float yOffsetLU_Top =  -320;
		private static readonly float yOffsetLU_Bottom = +260;
		private static readonly float yOffsetLL_Top =  +270 ;
		private static readonly float yOffsetLL_Bottom = yOffsetL;

		private static readonly float yOffsetRU_Top =  -320;
		private static readonly float yOffsetRU_Bottom = -270;
		private static readonly float yOffsetRL_Top =  -260;
		private static readonly float yOffsetRL_Bottom = +320;

		private readonly Vector2D textOffsetFromRegionTopLeft = new Vector2D(12f, 15.5f);

		/// <summary>
		/// Corners of the large left panel in HUD coordinates, x 40..920 and y 40..620; the log
		/// text and the statue log title are drawn here.
		/// </summary>
		private readonly Vector2D lu_tL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLU_Top + yOffsetCenter);
		private readonly Vector2D lu_tR = new Vector2D(xOffsetR_Left + xOffsetCenter, yOffsetLU_Top + yOffsetCenter);
		private readonly Vector2D lu_bL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLU_Bottom + yOffsetCenter);
		private readonly Vector2D lu_bR = new Vector2D(xOffsetR_Left + xOffsetCenter, yOffsetLU_Bottom + yOffsetCenter);

		/// <summary>
		/// Corners of the thin strip under the large left panel, x 40..920 and y 630..680; the help
		/// text and the map description go here.
		/// </summary>
		private readonly Vector2D ll_tL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLL_Top + yOffsetCenter);
		private readonly Vector2D ll_tR = new Vector2D(xOffsetR_Left + xOffsetCenter, yOffsetLL_Top + yOffsetCenter);
		private readonly Vector2D ll_bL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLL_Bottom + yOffsetCenter);
		private readonly Vector2D ll_bR = new Vector2D(xOffsetR_Left + xOffsetCenter, yOffsetLL_Bottom + yOffsetCenter);

		/// <summary>
		/// Corners of the top-right strip, y 40..90. Here the tL and bL points take the right edge
		/// (x 1260) and the tR and bR points the left edge (x 930), so ru_tR.X is the strip's left
		/// side, which is how MagnetUpdaterLog, Update and Draw use it.
		/// </summary>
		private readonly Vector2D ru_tL = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetRU_Top + yOffsetCenter);
		private readonly Vector2D ru_tR = new Vector2D(xOffsetL_Right + xOffsetCenter, yOffsetRU_Top + yOffsetCenter);
		private readonly Vector2D ru_bL = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetRU_Bottom + yOffsetCenter);
		private readonly Vector2D ru_bR = new Vector2D(xOffsetL_Right + xOffsetCenter, yOffsetRU_Bottom + yOffsetCenter);

		/// <summary>
		/// Corners of the tall right panel holding the log list, x 930..1260 and y 100..680;
		/// rl_tR.X is its right edge, where the scrollbar sits.
		/// </summary>
		private readonly Vector2D rl_tL = new Vector2D(xOffsetL_Right + xOffsetCenter, yOffsetRL_Top + yOffsetCenter);
		private readonly Vector2D rl_tR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetRL_Top + yOffsetCenter);
		private readonly Vector2D rl_bL = new Vector2D(xOffsetL_Right + xOffsetCenter, yOffsetRL_Bottom + yOffsetCenter);
		private readonly Vector2D rl_bR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetRL_Bottom + yOffsetCenter);

		/// <summary>
		/// Map panel corners: the upper map panel spans both columns, x 40..1260 and y 40..620, and
		/// is used for scissoring, render bounds and the border.
		/// </summary>
		private readonly Vector2D map_lu_tL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLU_Top + yOffsetCenter);
		private readonly Vector2D map_lu_tR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetLU_Top + yOffsetCenter);
		private readonly Vector2D map_lu_bL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLU_Bottom + yOffsetCenter);
		private readonly Vector2D map_lu_bR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetLU_Bottom + yOffsetCenter);

		/// <summary>
		/// Lower map strip, x 40..1260 and y 630..680, framed together with the map panel.
		/// </summary>
		private readonly Vector2D map_ll_tL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLL_Top + yOffsetCenter);
		private readonly Vector2D map_ll_tR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetLL_Top + yOffsetCenter);
		private readonly Vector2D map_ll_bL = new Vector2D(xOffsetL_Left + xOffsetCenter, yOffsetLL_Bottom + yOffsetCenter);
		private readonly Vector2D map_ll_bR = new Vector2D(xOffsetR_Right + xOffsetCenter, yOffsetLL_Bottom + yOffsetCenter);

		/// <summary>
		/// Static texts rebuilt by OnInputBindingsChanged, with the names of the currently bound
		/// keys and buttons substituted in.
		/// </summary>
		private static string strLogviewerHelp;
		private static string strMapDescription;

		/** The color of the whole HUD (map, logs). */
		public readonly ColorF COLOR_HUD = ColorF.DodgerBlue;

		/// <summary>
		/// Contains a "{count}" placeholder that Draw replaces with the profile's collected orb
		/// count.
		/// </summary>
		private readonly TranslatedString strOrbs = TranslationManager.GetWrapped("pda_orbs");

		private readonly GameControllerSingleplayer gameController;

		/// <summary>
		/// Registered with the game controller's extra blurriness in the constructor; Update sets
		/// it to Alpha each frame, so the world blurs as the HUD fades in.
		/// </summary>
		private readonly ValueSource blurriness = new ValueSource();

		/// <summary>
		/// realDeltaTime of the last Update. Draw passes it to MapRenderer.RenderMap, and the
		/// gamepad cursor glow decays with it.
		/// </summary>
		private float deltatime;

		/// <summary>
		/// Makes the "textlog_close" trigger group fire only once per instance; nothing in this
		/// class resets it.
		/// </summary>
		private bool closedEventTrigger;
		
		/// <summary>
		/// All input is read from player 0; keyboard and mouse are cached from that same input
		/// stream.
		/// </summary>
		private readonly IInputStream input = InputManager.GetInput(0);
		private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
		private readonly MouseState mouse = InputManager.GetInput(0).MouseState;

		/// <summary>
		/// Mouse position in HUD coordinates. While a gamepad drives a map magnet it is set to the
		/// snap point instead, so hover tests use that point.
		/// </summary>
		private Vector2D mousePositionOnHud;
		/// <summary>
		/// Mouse HUD position of the previous frame; the scrollbar drag moves by the Y difference
		/// from it.
		/// </summary>
		private Vector2D mousePosPrev;

		/// <summary>
		/// Normalized viewport position saved when the PDA opens; it is restored once the HUD
		/// closes, so the mouse returns to where it was. isMousePosSaved guards against saving
		/// twice or restoring without a save.
		/// </summary>
		private Vector2D mousePosWhenEnteringPda;
		private bool isMousePosSaved;

		/// <summary>
		/// Copied once from MapRenderer in the constructor and used as the HUD point that the
		/// player's map position is drawn at before scrolling.
		/// </summary>
		private readonly Vector3D mapCenterOffset;
		/// <summary>
		/// Current map pan in HUD units. Each frame Update eases it toward the target given by the
		/// cursor offset and scrolledPosOffset.
		/// </summary>
		private Vector2D mapScrolledPos;
		/// <summary>
		/// Accumulated manual scrolling from screen edges, D-pad, left stick and snapped magnets.
		/// It is kept inside mapScrollBounds and reset when the map opens.
		/// </summary>
		private Vector2D scrolledPosOffset;

		private bool isFirstFrame = true;

		private Magnet lastSnapped;

		private readonly MagnetHelper magnetHelperMap;
		private readonly MagnetHelper magnetHelperLog;
		
		/** List of magnets, all highlighting stories lying in the Log Viewer. Magnet references _are_ invalidated on
		 * the Log Viewer being scrolled. */
		private List<Magnet> logMagnetList;

		/// <summary>
		/// Snapped log magnet of the previous frame. Auto-scrolling of the list only runs when a
		/// magnet was snapped both last frame and this frame.
		/// </summary>
		private Magnet previousSnappedLogMagnet;

		/// <summary>
		/// Where Draw puts the cursor. With a gamepad it eases toward snap points; otherwise it
		/// follows the mouse.
		/// </summary>
		private Vector2D cursorPosition;
		/// <summary>
		/// Set when the mouse has input priority; Draw then reads the real mouse position itself
		/// instead of using cursorPosition.
		/// </summary>
		private bool updateCursorDirectly;
		/// <summary>
		/// Set once the eased gamepad cursor is within 1 unit of its snap target, after which it is
		/// locked onto the target.
		/// </summary>
		private bool isCursorReachedTargetYet;

		/** Map position where the player was last frame. While the player dies, the map beneath keeps being shown, so
		 * this variable holds the last map position and is used for map rendering. */
		private Vector3D mapPlayerPosPrev;
		private bool wasPlayerCharacterInsideCurrentRoom = true;
		private int mapCurrentRoomId = -1;

		/** 
		 * Data for map rendering 
		 */
		private IMapRenderableObject currentMapHoveredItem;
		/// <summary>
		/// Text of the hovered map item or connection. When hovering stops it is kept, so Draw can
		/// fade the last text out with hoveredItemDescriptionAlpha.
		/// </summary>
		private string currentMapHoveredItemDescription;
		private IMapRenderableObject previousMapHoveredItem;
		/// <summary>
		/// Set to 1 on hover and to 0 when the hover ends.
		/// </summary>
		private float mapItemHoverTime;
		/// <summary>
		/// Its seed is reset whenever a hover starts or ends, so the hovered item's size pulse
		/// starts from the same phase each time.
		/// </summary>
		private readonly SineWaveGenerator mapItemHoverSineWaveGenerator;

		/// <summary>
		/// One object, refilled every Draw with the visible map area expressed in MapRenderer's
		/// coordinates.
		/// </summary>
		private readonly Bounds mapRenderBounds = new Bounds();

		/// <summary>
		/// Per-edge arrow opacities from 0 to 1, eased toward 1 while the cursor is near that edge
		/// or scrolling that way.
		/// </summary>
		private float leftMapScrollArrowAlpha, topMapScrollArrowAlpha, rightMapScrollArrowAlpha, bottomMapScrollArrowAlpha;

		/// <summary>
		/// A quarter of the statue text's height; Draw moves the centred statue text up by it.
		/// </summary>
		private float textYOffset;
		private float hoveredItemDescriptionAlpha;

		/// <summary>
		/// Degrees, increasing 90 per second and wrapped back below 360; it spins the teleport icon
		/// in the map description.
		/// </summary>
		private float mapIconAngle;

		private string strTeleportMapDescription;
		/// <summary>
		/// Latched toggle: with a gamepad, a press of LeftShoulder or LeftTrigger flips it, and the
		/// map then stays open without holding the button.
		/// </summary>
		private bool isMapActivatedFromGamepad;
		
		/// <summary>
		/// Jumps to 1 when the gamepad cursor moves and decays toward 0, scaling the glow Draw puts
		/// next to the cursor.
		/// </summary>
		private float gamepadCursorVisibilityHelperSize;

		/**
		 * Data for statue log rendering
		 */
		private string currentStatueLogText;
		private string currentStatueLogTitle;
		/// <summary>
		/// Typing-effect counters: the float part advances with time and the int part is the number
		/// of letters drawn, capped at Length-1.
		/// </summary>
		private float currentStatueLogVisibleLetterF;
		private int currentStatueLogVisibleLetter;
		private float currentStatueLogTitleVisibleLetterF;
		private int currentStatueLogTitleVisibleLetter;
		private int currentStatueLogVisibleLetterPrev;

		/**
		 * Data for text log rendering
		 */
		private float textLogOpenedWithGamepadId;
		/// <summary>
		/// Id of whichever log is shown, -1 when none; reported by the test-data timer.
		/// </summary>
		private float currentAnyLogId;

		private readonly int progressKeyHeaderStoryLength = Profile.progressKeyHeaderStory.Length; // prefix length of story progress keys in front of the numerical story id

		private string currentTextLogText;
		private string currentTextLogTitle;
		private float currentTextLogVisibleLetterF;
		private int currentTextLogVisibleLetter;
		private float currentTextLogTitleVisibleLetterF;
		private int currentTextLogTitleVisibleLetter;
		private int currentTextLogVisibleLetterPrev;

		/// <summary>
		/// Row index under the cursor and the log id on that row; both are -1 when the cursor is
		/// off the list.
		/// </summary>
		private int currentTextLogRenderedId = -1; 
		private float currentTextLogId = -1; 

		/// <summary>
		/// The unlocked list is built from the profile only once per instance; later changes arrive
		/// through OnProgressChanged.
		/// </summary>
		private bool isTextLogTitlesInitialized;
		/// <summary>
		/// Y centre of the scrollbar thumb in HUD coordinates, kept within the track by a clamp
		/// each frame.
		/// </summary>
		private float textLogScrollBarPosRaw;
		private float textLogScrollBarLength, textLogScrollBarWidth, textLogScrollBarBufferLeft;
		private bool textLogScrollBarHovered, textLogScrollBarGrabbed;
		/// <summary>
		/// Scroll amount of the list in list units and its target; the current value eases toward
		/// the target.
		/// </summary>
		private float textLogScrollPosListCoordinates, textLogScrollPosListCoordinatesTarget;
		

		/// <summary>
		/// Unlocked log ids, kept sorted ascending; list row i shows unlockedTextLogs[i].
		/// </summary>
		private readonly List<float> unlockedTextLogs = new List<float>();

		/// <summary>
		/// Restarted whenever the gamepad cursor moves; after 350 ms without a restart the hovered
		/// entry opens by itself.
		/// </summary>
		private Stopwatch timerSinceStoppedOnListEntry = new Stopwatch();

		private bool textLogVisible;
		private bool statueLogVisible;

		/// <summary>
		/// Visibility of any overlay. Early in Update it covers only the two logs; after the map
		/// decision it includes the map, and that value carries into the next frame as wasIdle.
		/// </summary>
		private bool isAnyLogVisibleNow;

		private float textLogAlpha;
		private float mapAlpha;

		/// <summary>
		/// Seconds of log viewing accumulated for the test-data report; reset after each report and
		/// whenever a log is shown.
		/// </summary>
		private float timeSinceLastTestdataLogged;

		public bool IsTeleportInteractionEnabled { get; set; }
		public TeleportMachineBig TeleportInteractionSource { get; set; }

		/** The player's position on the map. This is relative to the map's coordinate system and does NOT correspond to
		 * the level's coordinate system. */
		public Vector3D PlayerPosOnMap { get; private set; }

		/** The map's angle in degrees in its current state. When the player changes rooms,
		 * the map is prerotated so that the room itself is always upright. By the way, this variable
		 * is internally used by PdaHud's display routines and is publicly given for convenience. */
		public float MapAngle { get; private set; }

		/** Room ID of the room, that is currently seen as the player's. -1 if none found. */
		public int PlayerRoomIdOnMap { get { return mapCurrentRoomId; } }


		
		/** Tells whether the map is set to be visible or not */
		public bool IsMapVisible { get; private set; }

		/// <summary>
		/// True while the text log viewer is shown without the statue log, or while a teleporter
		/// interaction is on; with a gamepad connected, an open map also counts. Note that
		/// &amp;&amp; binds tighter than || in the first line.
		/// </summary>
		public bool HasReservedEscapeKey
		{
			get
			{
				bool result = textLogVisible && !statueLogVisible || IsTeleportInteractionEnabled;
				if (GamepadInputManager.IsAnyGamepadConnected)
				{
					result |= IsMapVisible;
				}

				return result;
			}
		}

		/** This is the strength of the Swapper-Glitch-Fx. It always keeps a value from 0 to 1, depending on what Fx occurs. */
		public float GlitchFxAmount { get; private set; }

		/** A pointer to the progress time within the current log hud. In seconds. */
		public float TimeAtFullAlpha { get; set; }

		private bool scrollFocusOnSnapping = true;

		/// <summary>
		/// Wires the HUD into the controller's blur, the input-binding event and the render resize
		/// callback, and preallocates log magnets. Alpha starts at 0, so nothing draws until an
		/// overlay opens.
		/// </summary>
		public PdaHud(GameControllerSingleplayer gameController)
		{
			this.gameController = gameController;
			this.gameController.ExtraBlurriness.AddSource(blurriness);

			mapCenterOffset = MapRenderer.MapCenterOffset;
			mapItemHoverSineWaveGenerator = new SineWaveGenerator(10f);

			// A very low Z, always-on render and update, and rendering after translucent world
			// objects keep the HUD working even when it is invisible.
			ZPosition = -9999994f;
			isRenderedAlways = true;
			isUpdatedAlways = true;
			RenderMoment = RenderMoment.AfterTranslucentWithWorldTextures;

			Alpha = 0f;

			// Assigning this property replaces any callback set before; every window resize then
			// regenerates the map geometry.
			GraphicsManager.Renderer.OnResized = () => GenerateMap();

			InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;

			// Called once directly so the help and description texts exist before the first
			// binding change.
			OnInputBindingsChanged();

			logMagnetList = new List<Magnet>();

			// MagnetUpdaterLog indexes this list by list position, so the number of unlocked logs
			// must stay within these 250 magnets.
			for (int i = 0; i < 250; i++)
			{
				logMagnetList.Add(new Magnet());
			}

			magnetHelperMap = new MagnetHelper(
				() => MagnetUpdaterMap(),
				false,
				true);

			// Decided once, from the gamepad connection at construction time.
			bool allowUnsticking = !GamepadInputManager.IsAnyGamepadConnected;
			magnetHelperLog = new MagnetHelper(
				() => MagnetUpdaterLog(),
				true,
				allowUnsticking);

		}

		/// <summary>
		/// Registers a snap magnet for each map element that a gamepad cursor may land on. Without
		/// a teleporter source the int.MaxValue cast means "no type filter"; with one, only
		/// ConnectedRoom objects count, the player's own room is skipped, and obstacles are left
		/// out.
		/// </summary>
		public void MagnetUpdaterMap()
		{
			MapRenderableObjectType onlyThisType = this.TeleportInteractionSource == null ? (MapRenderableObjectType)int.MaxValue : MapRenderableObjectType.ConnectedRoom;

			// i counts rooms in draw-list order, which is also the room id: Update indexes
			// GetMapDrawList with CurrentRoomId.
			int i = -1;

			foreach (MapRoomRenderData room in WorldManager.GetMapDrawList())
			{
				i++;

				if (ProfileManager.CurrentProfile.IsLevelReached(room.RoomKey))
				{
					bool isPlayerInRoom = onlyThisType == MapRenderableObjectType.ConnectedRoom && i == gameController.CurrentRoomId;
					if (isPlayerInRoom) { continue; }

					foreach (IMapRenderableObject mapObject in room.RenderableObjects)
					{
						if (mapObject.Info.Magnet != null)
						{
							// Door icons get a magnet only while unexplored; all other objects
							// only when their visibility depends on progress.
							bool isUnexploredDoor = mapObject is DoorMapIcon && !((DoorMapIcon)mapObject).isExplored;
							bool showProgressBasedMapItems = !(mapObject is DoorMapIcon) && mapObject.Info.ProgressBasedVisibility;
							bool elementHasValidMapType = onlyThisType != MapRenderableObjectType.ConnectedRoom || mapObject.Info.MapRenderableObjectType == MapRenderableObjectType.ConnectedRoom;

							if (isUnexploredDoor || showProgressBasedMapItems)
							{
								if (elementHasValidMapType)
								{
									// Converted into HUD space so the magnet sits where
									// MapRenderer draws the object under the current scroll and
									// rotation.
									Vector2D ObstacleMagnetPosition = MapOffsetToHudPoint(mapObject.RenderPosOnMap.ToVector3D(0));
									MagnetHelper.Current.AddMagnetTo(mapObject.Info.Magnet, ObstacleMagnetPosition, ObstacleMagnetPosition, ObstacleMagnetPosition, 1f, mapObject, true);
								}
							}
						}
					}
				}

				if (onlyThisType != MapRenderableObjectType.ConnectedRoom)
				{
					foreach (MapRoom.ObstaclePoly mapObject in room.Obstacles)
					{
						if (mapObject.Magnet != null && mapObject.ProgressBasedVisibility && ProfileManager.CurrentProfile.IsLevelReached(room.RoomKey) && mapObject.Magnet != null)
						{
							// Averages the edge vertices to get a magnet point; e.g. (0,0), (4,0)
							// and (4,2) sum to (8,2), giving (2.67, 0.67).
							Vector2D obstacleMiddlePoint = mapObject.EdgeVerts[0];
							{
								for (int j = 1; j < mapObject.EdgeVerts.Length; j++)
								{
									obstacleMiddlePoint += mapObject.EdgeVerts[j];
								}
							}
							obstacleMiddlePoint.X = obstacleMiddlePoint.X / mapObject.EdgeVerts.Length;
							obstacleMiddlePoint.Y = obstacleMiddlePoint.Y / mapObject.EdgeVerts.Length;

							Vector2D ObstacleMagnetPosition = MapOffsetToHudPoint(obstacleMiddlePoint.ToVector3D(0));
							MagnetHelper.Current.AddMagnetTo(mapObject.Magnet, ObstacleMagnetPosition, ObstacleMagnetPosition, ObstacleMagnetPosition, 1f, mapObject, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Puts one magnet on each visible list row, following the same layout as Draw. The
		/// positions include the current scroll, so they move with the list and must be rebuilt
		/// after scrolling.
		/// </summary>
		public void MagnetUpdaterLog()
		{
			int numUnlockedLogs = unlockedTextLogs.Count;

			// 930 + 12 + 115 = 1057, to the right of each title's start.
			float xStart     = ru_tR.X + textOffsetFromRegionTopLeft.X + 115;
			float yTextRight = rl_tR.Y + textOffsetFromRegionTopLeft.Y - textLogScrollPosListCoordinates + 15;

			for (int i = 0; i < numUnlockedLogs; i++)
			{
				// Row 0 at scroll 0 lies at y 100 + 15.5 + 15 = 130.5, and each following row 20
				// lower. With the (160, -5) region size, the first position passed is (1217,
				// 125.5).
				float yStart = yTextRight + i * textLogViewerTextYSpacing;
				Vector2D magnetRegionPos = new Vector2D(xStart, yStart);
				Vector2D magnetRegionDim = new Vector2D(160, -5);

				MagnetHelper.Current.AddMagnetTo(logMagnetList[i], magnetRegionPos + magnetRegionDim, magnetRegionPos, magnetRegionPos, 1f, this, true);
			}
		}
		
		/** Converts a relative coordinate on the window to a map coordinate offset,
		 * taking the whole map view (zoom, rotation, position) into account. */
		public Vector3D HudPointToMapOffset(Vector2D hudPoint)
		{
			Vector3D off = -(mapCenterOffset - PlayerPosOnMap + mapScrolledPos) + hudPoint;
			off -= PlayerPosOnMap;
			off.RotateZ(-MapAngle);
			off += PlayerPosOnMap;

			return off;
		}

		/// <summary>
		/// Rotates the offset by MapAngle around PlayerPosOnMap, then moves it so the player lands
		/// at mapCenterOffset plus mapScrolledPos. E.g. with MapAngle 0, PlayerPosOnMap itself maps
		/// to mapCenterOffset + mapScrolledPos.
		/// </summary>
		public Vector2D MapOffsetToHudPoint(Vector3D offset)
		{
			offset -= PlayerPosOnMap;
			offset.RotateZ(+MapAngle);
			offset += PlayerPosOnMap;

			return (mapCenterOffset - PlayerPosOnMap + mapScrolledPos + offset).ToVector2D();
		}

		/// <summary>
		/// One translated title per unlocked log, allocated in GetCopy; the list hit test and the
		/// list rendering both read its Length.
		/// </summary>
		string[] textLogTitles;

		/// <summary>
		/// Per-frame state machine for the whole HUD. The order matters: visibility decisions come
		/// first, then alpha fades, then map scrolling and cursor, then the player's map position,
		/// map hover, the statue and text log typing, list scrolling, and finally the effects
		/// pushed to the game controller. All timing uses realDeltaTime, except the scroll arrow
		/// fades, which use deltaTime.
		/// </summary>
		public override void Update(float deltaTime, float realDeltaTime)
		{
			// Rates for the Matf adjust helpers: the overall HUD alpha changes faster than the
			// individual overlays.
			float		ALPHA_CHANGE_SPEED			= 5f;
			float		GLITCH_FX_CHANGE_SPEED		= 3f;
			float		CONJUNCTION_CHANGE_SPEED	= GLITCH_FX_CHANGE_SPEED;

			isFirstFrame = false;
			this.deltatime = realDeltaTime;

			// The map can open only after the portable map item is collected, unless a teleporter
			// has enabled the interaction.
			bool portableMapPresent = ItemHelper.HasItemProgressKey(typeof(MapDeviceCollectible));

			// Taken before refreshing isAnyLogVisibleNow, so it reflects last frame, map included.
			bool wasIdle = !isAnyLogVisibleNow;

			// Only the logs count here: an open log blocks the map, but an open map must not block
			// itself.
			isAnyLogVisibleNow = statueLogVisible || textLogVisible;

			bool canPdaBeUsedNow = gameController.IsPdaUsable && (portableMapPresent || IsTeleportInteractionEnabled) && !isAnyLogVisibleNow;

			// Keyboard opening is hold-to-show: the map is visible only while the key is down.
			bool showHideMapPressed = keyboard.IsDown(Program.Assets.keyQuickShowHideMap);

			if (GamepadInputManager.IsAnyGamepadConnected && !IsTeleportInteractionEnabled && canPdaBeUsedNow)
			{
				// Each fresh press flips the latch; while a button is held, showHideMapPressed
				// follows the latch, so a press that closes the latch does not keep the map open.
				if (input.GamepadStateCombined.GetButtonState(GamepadButton.LeftShoulder) == KeyOrButtonState.JustPressed ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.LeftTrigger) == KeyOrButtonState.JustPressed)
				{
					isMapActivatedFromGamepad = !isMapActivatedFromGamepad;
				}
				if (input.GamepadStateCombined.GetButtonState(GamepadButton.LeftShoulder) == KeyOrButtonState.Pressed ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.LeftTrigger) == KeyOrButtonState.Pressed)
				{
					showHideMapPressed = isMapActivatedFromGamepad;
				}
			}
			else
			{
				// Without a gamepad, or while a teleporter interaction is on, the latch is cleared
				// so the map never stays open by itself.
				isMapActivatedFromGamepad = false;
			}

			bool isMapShownNow = false;

			if (canPdaBeUsedNow)
			{
				if (showHideMapPressed || isMapActivatedFromGamepad || IsTeleportInteractionEnabled)
				{
					// A dead or missing player character keeps the map closed even when requested.
					if (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
					{
						IsMapVisible = true;
						textLogVisible = false;

						isMapShownNow = true;
					}
				}
			}

			if (!isMapShownNow)
			{
				IsMapVisible = false;

				// Reset map position
				if (!isAnyLogVisibleNow && Alpha > 0f && isMousePosSaved)
				{
					this.magnetHelperMap.ResetCursorPosition();

					InputManager.GetInput(0).SetMousePositionOnNormalizedViewportCoordinates(mousePosWhenEnteringPda);

					if (gameController.playerCharacter != null)
					{
						gameController.playerCharacter.IsCameraControllable = true;
						gameController.playerCharacter.CanUseSwapperDevice = true;
					}
					isMousePosSaved = false;
				}
			}

			bool keyShowIsJustPressed = keyboard.IsJustPressed(Program.Assets.keyShowTextlogs);
			bool keyPauseIsJustPressed = keyboard.IsJustPressed(Program.Assets.KeyPause);
			bool gamepadPauseIsJustPressed = false;
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				gamepadPauseIsJustPressed = input.GamepadStateCombined.GetButtonState(GamepadButton.Start) == KeyOrButtonState.JustPressed;
			}
			if (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && gameController.IsPdaUsable && !IsMapVisible && !statueLogVisible)
			{
				// Show-textlogs and pause both close an open list, but the keyboard pause key
				// cannot open it; gamepad Start can, since only keyPauseIsJustPressed is excluded
				// below.
				if (keyShowIsJustPressed || keyPauseIsJustPressed || gamepadPauseIsJustPressed)
				{
					if (textLogVisible)
					{
						if (sndPlayerCharacterAppear != null)
						{
							sndPlayerCharacterAppear.FadeOutAndRemove(0.03f);
							sndPlayerCharacterAppear = null;
						}

						ISoundPlayer sound = SoundManager.PlaySound(Program.Assets.sndPdaExitBeep, Position);
						sound.PositionOnListener = true;

						HideTextLog();

						// Fires the close trigger group only when the controller asks for it, and
						// only the first time.
						if (gameController.TextlogCloseTrigger && !closedEventTrigger)
						{
							TriggerHelper.TriggerTrueOnTriggerGroup("textlog_close");
							closedEventTrigger = true;
						}
					}
					else if (!keyPauseIsJustPressed)
					{
						ISoundPlayer sound = SoundManager.PlaySound(Program.Assets.sndPdaEnterBeep, Position);
						sound.PositionOnListener = true;

						// Because before the UI code is re-run in subsequent frames, 
						// the snap in the log viewer must be to make the magnet be with correct coordinates.
						if (GamepadInputManager.IsAnyGamepadConnected)
						{
							magnetHelperLog.SnapToMagnet(logMagnetList[0]);
						}

						// -1 lets the first entry the cursor rests on open automatically.
						textLogOpenedWithGamepadId = -1;

						ShowTextLogList();
					}
				}
			}
			
			// Whenever the PDA becomes unusable, the text log is forced closed, even mid-view.
			if (!gameController.IsPdaUsable)
			{
				HideTextLog();
			}

			isAnyLogVisibleNow = statueLogVisible || textLogVisible || IsMapVisible;

			// Previous values let the code below detect the frame a fade ends (back to 0) or a
			// text-log fade begins.
			float previousGlitchFXAmount = GlitchFxAmount;

			float previousTextlogAlpha = textLogAlpha;

			mapAlpha = Matf.AdjustTowardsValue(mapAlpha, IsMapVisible ? 1 : 0, realDeltaTime, CONJUNCTION_CHANGE_SPEED);
			// The glitch amount follows the statue log, so it reaches 0 only after the statue log
			// has faded out.
			GlitchFxAmount = Matf.AdjustTowardsValue(GlitchFxAmount, statueLogVisible ? 1 : 0, realDeltaTime, CONJUNCTION_CHANGE_SPEED);
			textLogAlpha = Matf.AdjustTowardsValue(textLogAlpha, textLogVisible && !statueLogVisible ? 1 : 0, realDeltaTime, CONJUNCTION_CHANGE_SPEED);

			bool fadingInOrOut = gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && isAnyLogVisibleNow;
			Alpha = Matf.AdjustTowardsValue(Alpha, fadingInOrOut ? 1 : 0, realDeltaTime, ALPHA_CHANGE_SPEED);

			// Counts up to at most 2 seconds while the HUD is fully opaque, and drops to 0 on any
			// frame it is not.
			if (Alpha == 1f)
			{
				TimeAtFullAlpha = Math.Min(2f, TimeAtFullAlpha + realDeltaTime);
			}
			else
			{
				TimeAtFullAlpha = 0f;
			}
			
			// "one-time" events (PDA appears/disappears)
			if (isAnyLogVisibleNow && wasIdle && !isMousePosSaved)
			{
				if (gameController.playerCharacter != null)
				{
					gameController.playerCharacter.IsCameraControllable = false;
					if (!statueLogVisible)
					{
						gameController.playerCharacter.CanUseSwapperDevice = false;
					}
				}

				mousePosWhenEnteringPda = InputHelper.MousePosInWindowCoordinatesToRelativeWindowCoordinates(Matf.ToVector2i(mouse.Position));

				isMousePosSaved = true;
			}

			if (Alpha > 0f && isAnyLogVisibleNow)
			{
				mousePositionOnHud = GraphicsManager.Camera.MouseToHudPoint(mouse.Position);
			}

			// While hidden, a starting pan is precomputed from the mouse: -0.8 times its offset
			// from the map centre. E.g. a mouse 100 units right of centre gives a pan of -80, so
			// the map opens already shifted.
			if (Alpha == 0f)
			{
				// Reset the map position
				Vector2D scrolledPos2D = GraphicsManager.Camera.MouseToHudPoint(mouse.Position) - mapCenterOffset.ToVector2D();
				scrolledPos2D *= -0.8f;

				mapScrolledPos = scrolledPos2D;
			}

			if (IsMapVisible)
			{
				magnetHelperMap.Activate(0);

				if (showHideMapPressed)
				{
					// Holding the map key while a teleporter source is set but its interaction is
					// off drops that source, leaving a plain PDA map.
					if (!IsTeleportInteractionEnabled && TeleportInteractionSource != null)
					{
						IsTeleportInteractionEnabled = false;
						TeleportInteractionSource = null;
					}
				}

				// First frame of the map: manual scrolling and arrows reset, and the mouse is
				// pulled into the central part of the viewport, 0.35..0.65 horizontally and
				// 0.35..0.58 vertically, so it does not start in an edge-scroll zone.
				if (wasIdle)
				{
					scrolledPosOffset = default(Vector2D);
					leftMapScrollArrowAlpha = 0;
					rightMapScrollArrowAlpha = 0;
					topMapScrollArrowAlpha = 0;
					bottomMapScrollArrowAlpha = 0;

					// Keep the mouse cursor away from the map's edges when entering the map
					float edgeMargin = 0.35f;
					Vector2i mousePos = new Vector2i((int)mouse.Position.X, (int)mouse.Position.Y);
					Vector2D mousePosRelative = InputHelper.MousePosInWindowCoordinatesToRelativeWindowCoordinates(mousePos);
					mousePosRelative.X = Matf.ClampToRange(mousePosRelative.X, edgeMargin, 1f - edgeMargin);
					mousePosRelative.Y = Matf.ClampToRange(mousePosRelative.Y, edgeMargin, 1f - edgeMargin - 0.07f);
					InputManager.GetInput(0).SetMousePositionOnNormalizedViewportCoordinates(new Vector2D(mousePosRelative.X, mousePosRelative.Y));
				}

				// The teleporter's own map screen is hidden once the PDA map takes over with the
				// interaction off.
				if (!IsTeleportInteractionEnabled && TeleportInteractionSource != null)
				{
					TeleportInteractionSource.HideMapScreen();
				}

				if (!isMousePosSaved)
				{
					if (gameController.playerCharacter != null)
					{
						gameController.playerCharacter.IsCameraControllable = false;
						gameController.playerCharacter.CanUseSwapperDevice = false;
					}

					mousePosWhenEnteringPda = InputHelper.MousePosInWindowCoordinatesToRelativeWindowCoordinates(Matf.ToVector2i(mouse.Position));
					
					isMousePosSaved = true;
				}


				Vector2D mousePosOnHudPoint = GraphicsManager.Camera.MouseToHudPoint(mouse.Position);
				Vector2D mousePosOnHudPointIdeal = mousePosOnHudPoint;

				// Game scrolls mouse pos to this point
				Vector2D scrolledPos2D = mousePosOnHudPoint - mapCenterOffset.ToVector2D();
				scrolledPos2D *= -0.2f;
				mousePosOnHudPoint -= TE.Globals.RenderWindow.ProjectionSize * 0.5f;

				// 250 units per second of manual scrolling.
				float scrollSpeed = 250f * realDeltaTime;


				// show *little* indicator icons for when the user has scrolled a little
				float scrollArrowThresholdStart		= 300f;
				float scrollArrowThresholdVerbose	= 200f;
				float scrollArrowThresholdOffset	= 110f;

				float scrollArrowThresholdOffsetClamp	= scrollArrowThresholdOffset;

				float scrollAlphaSpeed = 5f;

				bool scrollLeft			= false;
				bool scrollRight		= false;
				bool scrollTop			= false;
				bool scrollBottom		= false;

				// Map Scroll

				if (GamepadInputManager.IsAnyGamepadConnected)
				{
					// Moving the gamepad cursor or the right stick hands scrolling back to edge
					// and snap focus.
					if (input.GamepadStateCombined.CursorJustMoved || input.GamepadStateCombined.StickRight.Position.Magnitude > 0f)
					{
						scrollFocusOnSnapping = true;
					}
				}

				// Gamepad input
				if (GamepadInputManager.IsAnyGamepadConnected)
				{
					// D-pad directions and the left stick scroll directly and suspend edge/snap
					// focus; the stick adds up to 3 times the scroll speed, scaled by its
					// deflection.
					if (input.GamepadStateCombined.GetButtonState(GamepadButton.DPadLeft) == KeyOrButtonState.Pressed)
					{
						scrollLeft = true;
						scrollFocusOnSnapping = false;
					}
					if (input.GamepadStateCombined.GetButtonState(GamepadButton.DPadRight) == KeyOrButtonState.Pressed)
					{
						scrollRight = true;
						scrollFocusOnSnapping = false;
					}
					if (input.GamepadStateCombined.GetButtonState(GamepadButton.DPadUp) == KeyOrButtonState.Pressed)
					{
						scrollTop = true;
						scrollFocusOnSnapping = false;
					}
					if (input.GamepadStateCombined.GetButtonState(GamepadButton.DPadDown) == KeyOrButtonState.Pressed)
					{
						scrollBottom = true;
						scrollFocusOnSnapping = false;
					}

					if (input.GamepadStateCombined.StickLeft.Position.Magnitude > 0f)
					{
						scrollFocusOnSnapping = false;

						scrolledPosOffset.X += input.GamepadStateCombined.StickLeft.Position.X * scrollSpeed * 3f;
						scrolledPosOffset.Y += input.GamepadStateCombined.StickLeft.Position.Y * scrollSpeed * 3f;
					}

					if (this.magnetHelperMap.stuck)
					{
						Vector2D pos = this.magnetHelperMap.snappedMagnet.SnapPosition;

						// These input lines fix an unsolved bug (#3) where on gamepad he cursor glitches off the panel into infinity, causing a viewer hwindow resize.
						if (pos.X < 0 || pos.X > 1280 || pos.Y < 0 || pos.Y > 720)
						{
							this.magnetHelperMap.IsUnsnappingAllowed = false;
						}
						else
						{
							this.magnetHelperMap.IsUnsnappingAllowed = true;
						}
					}
				}

				// Edge scrolling, e.g. a centre-relative x of -500 is below -600 + 110 = -490, so
				// the map scrolls left.
				if (scrollFocusOnSnapping)
				{
					if (mousePosOnHudPoint.X < xOffsetL_Left + scrollArrowThresholdOffsetClamp)
					{
						scrollLeft = true;
					}
					if (mousePosOnHudPoint.X > xOffsetR_Right - scrollArrowThresholdOffsetClamp)
					{
						scrollRight = true;
					}
					if (mousePosOnHudPoint.Y < yOffsetLU_Top + scrollArrowThresholdOffsetClamp)
					{
						scrollTop = true;
					}
					if (mousePosOnHudPoint.Y > yOffsetLU_Bottom - scrollArrowThresholdOffsetClamp)
					{
						scrollBottom = true;
					}
				}


				// Arrows stay hidden while the cursor is stuck to a magnet, even at an edge.
				if (!magnetHelperMap.stuck && (mousePosOnHudPoint.X < xOffsetL_Left + scrollArrowThresholdStart || scrollLeft))
				{
					leftMapScrollArrowAlpha = Matf.InterpolateTowardsValue(leftMapScrollArrowAlpha, 1, deltaTime, scrollAlphaSpeed);
				}
				else
				{
					leftMapScrollArrowAlpha = Matf.InterpolateTowardsValue(leftMapScrollArrowAlpha, 0, deltaTime, scrollAlphaSpeed);
				}


				if (!magnetHelperMap.stuck && (mousePosOnHudPoint.X > xOffsetR_Right - scrollArrowThresholdStart || scrollRight))
				{
					rightMapScrollArrowAlpha = Matf.InterpolateTowardsValue(rightMapScrollArrowAlpha, 1, deltaTime, scrollAlphaSpeed);
				}
				else
				{
					rightMapScrollArrowAlpha = Matf.InterpolateTowardsValue(rightMapScrollArrowAlpha, 0, deltaTime, scrollAlphaSpeed);
				}


				if (!magnetHelperMap.stuck && (mousePosOnHudPoint.Y < yOffsetLU_Top + scrollArrowThresholdVerbose || scrollTop))
				{
					topMapScrollArrowAlpha = Matf.InterpolateTowardsValue(topMapScrollArrowAlpha, 1, deltaTime, scrollAlphaSpeed);
				}
				else
				{
					topMapScrollArrowAlpha = Matf.InterpolateTowardsValue(topMapScrollArrowAlpha, 0, deltaTime, scrollAlphaSpeed);
				}


				if (!magnetHelperMap.stuck && (mousePosOnHudPoint.Y > yOffsetLU_Bottom - scrollArrowThresholdVerbose || scrollBottom))
				{
					bottomMapScrollArrowAlpha = Matf.InterpolateTowardsValue(bottomMapScrollArrowAlpha, 1, deltaTime, scrollAlphaSpeed);
				}
				else
				{
					bottomMapScrollArrowAlpha = Matf.InterpolateTowardsValue(bottomMapScrollArrowAlpha, 0, deltaTime, scrollAlphaSpeed);
				}

				if (scrollLeft)
				{
					scrolledPosOffset.X -= scrollSpeed;
				}
				if (scrollRight)
				{
					scrolledPosOffset.X += scrollSpeed;
				}
				if (scrollTop)
				{
					scrolledPosOffset.Y -= scrollSpeed;
				}
				if (scrollBottom)
				{
					scrolledPosOffset.Y += scrollSpeed;
				}

				// A snapped magnet near a panel edge scrolls the map 5 times faster, to bring the
				// target into view.
				if (this.magnetHelperMap.stuck && scrollFocusOnSnapping)
				{
					Vector2D pos = this.magnetHelperMap.snappedMagnet.SnapPosition - TE.Globals.RenderWindow.ProjectionSize * 0.5f;

					if (pos.X < xOffsetL_Left + scrollArrowThresholdOffsetClamp)
					{
						scrolledPosOffset.X -= scrollSpeed * 5f;
					}
					if (pos.X > xOffsetR_Right - scrollArrowThresholdOffsetClamp)
					{
						scrolledPosOffset.X += scrollSpeed * 5f;
					}
					if (pos.Y < yOffsetLU_Top + scrollArrowThresholdOffset)
					{
						scrolledPosOffset.Y -= scrollSpeed * 5f;
					}
					if (pos.Y > yOffsetLU_Bottom - scrollArrowThresholdOffset)
					{
						scrolledPosOffset.Y += scrollSpeed * 5f;
					}
				}

				// The clamp is done in unrotated map space: the offset is rotated back, moved to
				// the player's map position, clamped to mapScrollBounds, then transformed again,
				// so the limits do not turn with MapAngle.
				scrolledPosOffset.Rotate(-Matf.ToRadians(MapAngle));
				scrolledPosOffset += PlayerPosOnMap.ToVector2D();
				mapScrollBounds.ClampInside(ref scrolledPosOffset);
				scrolledPosOffset -= PlayerPosOnMap.ToVector2D();
				scrolledPosOffset.Rotate(Matf.ToRadians(MapAngle));

				// Eases the pan toward its target by 7·dt of the gap each frame. Steps of 0.5 or
				// less are dropped, so small leftovers leave the map still. The cursor moves by
				// the same step, so it stays over the same map spot.
				Vector2D relativePositionSum = (scrolledPos2D - mapScrolledPos - scrolledPosOffset) * realDeltaTime * 7f;
				if (relativePositionSum.Magnitude > 0.5f)
				{
					mapScrolledPos += relativePositionSum;

					cursorPosition += relativePositionSum;
				}

				// Update mouse cursor position
				if (!input.MousePriority)
				{
					updateCursorDirectly = false;
					if (MagnetHelper.Current != null && MagnetHelper.Current.stuck)
					{
						magnetHelperMap.RebuildList(); // HACK? IS THIS COMPUTATION TOO ADVANCED FOR UPDATE()? It's required to prevent cursor jumping...

						mousePosOnHudPointIdeal = this.magnetHelperMap.snappedMagnet.SnapPosition;

						Vector2D relativePositionDot = mousePosOnHudPointIdeal - cursorPosition;

						if (relativePositionDot.Magnitude > 40f) // A point was snapped; go towards this point!
						{
							isCursorReachedTargetYet = false;
						}

						if (!isCursorReachedTargetYet)
						{
							Vector2D relativePositionDotChange = relativePositionDot * realDeltaTime * 30f;

							// A step is applied only when it is shorter than the remaining
							// distance, i.e. when 30·dt < 1; a frame longer than 1/30 s leaves the
							// cursor in place rather than overshoot.
							if (relativePositionDotChange.Magnitude < relativePositionDot.Magnitude)
							{
								cursorPosition += relativePositionDotChange;
							}

							if (relativePositionDot.Magnitude < 1f)
							{
								isCursorReachedTargetYet = true;
							}
						}

						if (isCursorReachedTargetYet)
						{
							cursorPosition = mousePosOnHudPointIdeal;
						}
					}
					else
					{
						cursorPosition = mousePosOnHudPointIdeal;
					}

					// Hover tests use the snap point, not the eased cursor.
					mousePositionOnHud = mousePosOnHudPointIdeal;
				}
				else
				{
					updateCursorDirectly = true;
				}

				if (updateCursorDirectly)
				{
					cursorPosition = mousePosOnHudPointIdeal;
				}
			}

			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				// The D-pad scrolls the map, so its normal bindings are turned off while the map
				// is visible.
				input.GamepadSettings.DisableDPadBindings = IsMapVisible;

				if (input.GamepadStateCombined.StickRight.StickJustMoved ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.DPadUp) == KeyOrButtonState.Pressed ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.DPadDown) == KeyOrButtonState.Pressed ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.DPadLeft) == KeyOrButtonState.Pressed ||
				    input.GamepadStateCombined.GetButtonState(GamepadButton.DPadRight) == KeyOrButtonState.Pressed)
				{
					gamepadCursorVisibilityHelperSize = 1f;
				}

				// After a move the glow starts at size 1 and then shrinks toward 0 at rate 2.3.
				gamepadCursorVisibilityHelperSize = Matf.InterpolateTowardsValue(gamepadCursorVisibilityHelperSize, 0f, deltatime, 2.3f);
			}



			// Background processing to detect where the player char is on the map
			mapCurrentRoomId = gameController.CurrentRoomId;
			// The room id indexes the map draw list; -1 means no room and skips the position
			// update.
			MapRoomRenderData playerRoomOnMap = gameController.CurrentRoomId > -1 ? WorldManager.GetMapDrawList()[gameController.CurrentRoomId] : null;
			if (playerRoomOnMap != null && gameController.playerCharacter != null)
			{
				MapAngle = playerRoomOnMap.AngleOnMapCoordinates;

				// Orient the map... ONLY WHEN PLAYER IS NOT GRAVITY-ORIENTED!
				if (gameController.StartGravity.MagnitudeSq < 1f)
				{
					MapAngle -= gameController.playerCharacter.MovementPhysicsBodyDegreeAngle;
				}

				Vector2D pos = gameController.playerCharacter.Position.ToVector2D();
				// The level position is rotated by the room's negative map angle, scaled by 0.02
				// and moved to the room's map position. E.g. (500, 0) in an unrotated room at map
				// (10, 20) becomes (20, 20).
				pos = pos.Rotated(-Matf.ToRadians(playerRoomOnMap.AngleOnMapCoordinates)) * 0.02f + playerRoomOnMap.PositionOnMapCoordinates;
				PlayerPosOnMap = pos.ToVector3D(0);

				bool isPlayerInsideRoom = playerRoomOnMap.IsPointInside(PlayerPosOnMap.ToVector2D());

				// Check if player switches between being inside a map room polygon.
				if (isFirstFrame || isPlayerInsideRoom && wasPlayerCharacterInsideCurrentRoom)
				{
					mapPlayerPosPrev = PlayerPosOnMap;
				}
				else
				{
					PlayerPosOnMap = mapPlayerPosPrev;
				}

				wasPlayerCharacterInsideCurrentRoom = isPlayerInsideRoom;
			}

			mapIconAngle += realDeltaTime * 90;
			if (mapIconAngle > 360)
			{
				mapIconAngle -= 360;
			}

			mapItemHoverSineWaveGenerator.AddToSeed(realDeltaTime);

			MapRenderer.Update(realDeltaTime);

			if (mapAlpha > 0)
			{
				// Find which area the cursor is hovering
				bool teleportMapEnabled = PrivateConfig.Cheats.IsMapTeleportEnabled && mapAlpha > 0.5f && keyboard.IsDown(Program.Assets.KeyDebugCheat);

				Vector3D mapPosHovered = HudPointToMapOffset(mousePositionOnHud);
				
				int colliderRoomId;
				string overlappedRoomName = MapRenderer.GetOverlappedRoomName(mapPosHovered.ToVector2D(), out colliderRoomId);

				string hoveredItemDescriptionStringDynamic;
				IMapRenderableObject overlappedItem = MapRenderer.GetOverlappedItem(mapPosHovered.ToVector2D(), colliderRoomId, teleportMapEnabled, out hoveredItemDescriptionStringDynamic);

				// Handle hover, click in either a room or an item on the map
				if (overlappedItem != null)
				{
					// Starting a hover from nothing resets the pulse phase.
					if (currentMapHoveredItem == null)
					{
						mapItemHoverSineWaveGenerator.Seed = 0;
					}

					currentMapHoveredItem = overlappedItem;
					currentMapHoveredItemDescription = overlappedItem.Description;
					hoveredItemDescriptionAlpha = Matf.InterpolateTowardsValue(hoveredItemDescriptionAlpha, 1, realDeltaTime, 10f);

					mapItemHoverTime = 1f;

					TeleportMachineBig teleporter = currentMapHoveredItem as TeleportMachineBig;
					if (IsTeleportInteractionEnabled && teleporter != null)
					{
						// A teleporter click counts only for another, valid room and a fresh left
						// click; it hands the choice to the source and then disables the PDA and
						// the interaction.
						if (colliderRoomId != mapCurrentRoomId && mouse.IsJustPressed(MouseButton.Left) && colliderRoomId > -1)
						{
							TeleportInteractionSource.OnInteract(overlappedRoomName, teleporter.DoorId);
							gameController.IsPdaUsable = false;
							IsTeleportInteractionEnabled = false;
						}
					}
				}
				else if (hoveredItemDescriptionStringDynamic != null) // i.e. there's no item on the map, but a connection to another room is reported to be there
				{
					mapItemHoverTime = 1f;
					currentMapHoveredItemDescription = hoveredItemDescriptionStringDynamic;
					hoveredItemDescriptionAlpha = Matf.InterpolateTowardsValue(hoveredItemDescriptionAlpha, 1, realDeltaTime, 10f);
				}
				else
				{
					// When hovering stops, the description text is kept and only its alpha fades
					// to 0.
					if (currentMapHoveredItem != null)
					{
						mapItemHoverSineWaveGenerator.Seed = 0;
						mapItemHoverTime = 0f;
						currentMapHoveredItem = null;
						previousMapHoveredItem = currentMapHoveredItem;
					}

					hoveredItemDescriptionAlpha = Matf.InterpolateTowardsValue(hoveredItemDescriptionAlpha, 0, realDeltaTime, 10f);
				}

				// Handle hover, click in a room
				if (teleportMapEnabled && colliderRoomId > -1 && overlappedRoomName != null)
				{
					if (mouse.IsJustPressed(MouseButton.Left))
					{
						// Cheat clicks: on an orb, its value and progress key are added to the
						// profile; on empty room space, the room is marked reached and the game
						// fades out to spawn point 0 there.
						if (currentMapHoveredItem != null)
						{
							LightOrbCollectible orb = currentMapHoveredItem as LightOrbCollectible;

							if (orb != null)
							{
								ProfileManager.CurrentProfile.OrbsCollected += (int)orb.OrbValue;
								ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(orb.ProgressKey);
							}
						}
						else
						{
							ProfileManager.CurrentProfile.AddLevelProgressKey(overlappedRoomName);
							gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(overlappedRoomName, 0));
							gameController.FadeOut(0.3f);
						}
					}
				}

				// Hide teleport machine's map when requested
				if (IsTeleportInteractionEnabled && mapAlpha > 0.5f && TeleportInteractionSource != null)
				{
					// Interact or pause closes the teleporter's map once the map is more than half
					// visible.
					if (keyboard.IsJustPressed(Program.Assets.KeyInteract) || keyboard.IsJustPressed(Program.Assets.KeyPause))
					{
						TeleportInteractionSource.HideMapScreen();
					}
				}
			}
			else
			{
				mapItemHoverSineWaveGenerator.Seed = 0;
			}

			// Once the glitch has fully faded, the statue log text and title are cleared, so the
			// next statue log starts empty.
			if (previousGlitchFXAmount > 0 && GlitchFxAmount == 0)
			{
				currentStatueLogText		= null;

				currentStatueLogVisibleLetter		= 0;
				currentStatueLogVisibleLetterF		= 0;
				currentStatueLogVisibleLetterPrev	= 0;

				currentStatueLogTitle				= null;

				currentStatueLogTitleVisibleLetter	= 0;
				currentStatueLogTitleVisibleLetterF	= 0;
				currentStatueLogVisibleLetterPrev	= 0;
			}

			if (currentStatueLogText != null)
			{
				// The statue log body appears all at once; only its title types out, at 30 letters
				// per second.
				currentStatueLogVisibleLetterF	= currentStatueLogText.Length;
				currentStatueLogVisibleLetter	= currentStatueLogText.Length;

				if (currentStatueLogTitle != null && currentStatueLogTitleVisibleLetterF < currentStatueLogTitle.Length)
				{
					currentStatueLogTitleVisibleLetterF		+= realDeltaTime * 30;
					currentStatueLogTitleVisibleLetter		 = Math.Min((int)currentStatueLogTitleVisibleLetterF, currentStatueLogTitle.Length - 1);
				}
			}

			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				// With a gamepad, the D-pad moves the mouse while the text log viewer is up, for
				// both gameplay and menu input.
				input.GamepadSettings.UseDpadForMouse = textLogVisible;

				InputManager.GetMenuInput().GamepadSettings.UseDpadForMouse = textLogVisible;
			}

			// Log viewer interaction runs as long as it is fading or visible; magnets are
			// activated only while it is meant to be visible.
			if (textLogAlpha > 0)
			{
				cursorPosition = mousePositionOnHud;
				if (textLogVisible)
				{
					magnetHelperLog.Activate(0);
				}

				bool usageCheckMouseClick = mouse.IsJustPressed(MouseButton.Left);

				// Track 680 - 100 = 580 units; content height (n + 1) × 20. E.g. n = 59 gives
				// 1200, a thumb of 580²/1200 ≈ 280.3 and a scrollable length of 1200 - 580 + 15.5
				// = 635.5. For n = 10 the thumb fills the track and the length clamps to 0.
				float textLogScrollBarUsableRange = rl_bR.Y - rl_tR.Y;
				float textLogScrollBarContentRange = (unlockedTextLogs.Count + 1) * textLogViewerTextYSpacing;
				float textLogScrollBarContentLength = Matf.ClampAboveOrToZero(textLogScrollBarContentRange - textLogScrollBarUsableRange + textOffsetFromRegionTopLeft.Y);

				textLogScrollBarLength = Math.Min(textLogScrollBarUsableRange, textLogScrollBarUsableRange * textLogScrollBarUsableRange / textLogScrollBarContentRange);
				// Thumb centre when the thumb touches the top of the track.
				float textLogScrollBarPosOffset = rl_tR.Y + textLogScrollBarLength * 0.5f;

				// First frame of fading in: the scrollbar is sized and reset to the top, and
				// mousePosPrev is seeded so the first drag delta is zero.
				if (previousTextlogAlpha <= 0)
				{
					textLogScrollBarWidth = 25f;
					textLogScrollBarBufferLeft = 10f;

					textLogScrollBarGrabbed = false;
					textLogScrollBarPosRaw = textLogScrollBarPosOffset;
					textLogScrollPosListCoordinates = 0f;
					textLogScrollPosListCoordinatesTarget = 0f;

					this.mousePosPrev = this.mousePositionOnHud;
				}

				// The thumb is hovered when the cursor is within 25 units left of the panel's
				// right edge and between the thumb's ends.
				textLogScrollBarHovered = mousePositionOnHud.X > rl_tR.X - textLogScrollBarWidth && mousePositionOnHud.X < rl_tR.X &&
				                          mousePositionOnHud.Y > textLogScrollBarPosRaw - textLogScrollBarLength * 0.5f && mousePositionOnHud.Y < textLogScrollBarPosRaw + textLogScrollBarLength * 0.5f;

				if (usageCheckMouseClick && textLogScrollBarHovered)
				{
					// A click that grabs the thumb is used up, so it cannot also open a list
					// entry.
					textLogScrollBarGrabbed = true;
					usageCheckMouseClick = false;
				}

				if (GamepadInputManager.IsAnyGamepadConnected)
				{
					if (input.GamepadStateCombined.CursorJustMoved || input.GamepadStateCombined.StickLeft.Position.Magnitude > 0f)
					{
						this.timerSinceStoppedOnListEntry.Restart();
					}
				}

                // The wheel scrolls while the cursor is over the list panel (x 930..1260, y
                // 100..680) and the thumb is not grabbed; with a gamepad, only while both sticks
                // are idle. A WheelDelta of 1 moves the thumb up by 580/(n + 1), e.g. 20 for n =
                // 28.
                if (!textLogScrollBarGrabbed && mousePositionOnHud.X > this.ru_tR.X && mousePositionOnHud.X < this.rl_tR.X && 
                    mousePositionOnHud.Y > this.rl_tR.Y && mousePositionOnHud.Y < this.rl_bR.Y)
                {
                    if (GamepadInputManager.IsAnyGamepadConnected)
                    {
                        if (input.GamepadStateCombined.StickLeft.Position.MagnitudeSq == 0f &&
                            input.GamepadStateCombined.StickRight.Position.MagnitudeSq == 0f)
                        {
                            textLogScrollBarPosRaw -= mouse.WheelDelta * (1f / (this.unlockedTextLogs.Count + 1)) * textLogScrollBarUsableRange;
                        }
                    }
                    else
                    {
                        textLogScrollBarPosRaw -= mouse.WheelDelta * (1f / (this.unlockedTextLogs.Count + 1)) * textLogScrollBarUsableRange;
                    }
                }

				// With a gamepad, a snapped row more than 7 rows (140 units) from the track's top
				// or bottom pushes the thumb by 0.04 per unit beyond that. E.g. y 560 against 680
				// - 140 = 540 gives +0.8; pushes of 0.5 or less (12.5 units or less beyond) are
				// ignored.
				if (this.magnetHelperLog.snappedMagnet != null && this.previousSnappedLogMagnet != null)
				{
					if (!input.MousePriority)
					{
						int autoscrollStopThresholdIds = 7;
						float autoscrollFactor = 0f;
						if (this.magnetHelperLog.snappedMagnet.AttractorPositionEnter.Y > this.rl_bR.Y - autoscrollStopThresholdIds * textLogViewerTextYSpacing)
						{
							autoscrollFactor = (this.magnetHelperLog.snappedMagnet.AttractorPositionEnter.Y - (this.rl_bR.Y - autoscrollStopThresholdIds * textLogViewerTextYSpacing)) * 0.04f;
						}
						else if(this.magnetHelperLog.snappedMagnet.AttractorPositionEnter.Y < this.rl_tR.Y + autoscrollStopThresholdIds * textLogViewerTextYSpacing)
						{
							autoscrollFactor = (this.magnetHelperLog.snappedMagnet.AttractorPositionEnter.Y - (this.rl_tR.Y + autoscrollStopThresholdIds * textLogViewerTextYSpacing)) * 0.04f;
						}

						if (autoscrollFactor > 0.5f || autoscrollFactor < -0.5f)
						{
							this.textLogScrollBarPosRaw += autoscrollFactor;
						}
					}
				}

				this.previousSnappedLogMagnet = this.magnetHelperLog.snappedMagnet;

				if (textLogScrollBarGrabbed)
				{
					// The thumb follows the mouse's Y movement since last frame until the left
					// button is released.
					textLogScrollBarPosRaw += mousePositionOnHud.Y - mousePosPrev.Y;

					if (mouse.IsJustReleased(MouseButton.Left))
					{
						textLogScrollBarGrabbed = false;
					}
				}

				// Keeps the whole thumb within the track.
				textLogScrollBarPosRaw = Matf.ClampToRange(textLogScrollBarPosRaw, rl_tR.Y + textLogScrollBarLength * 0.5f, rl_bR.Y - textLogScrollBarLength * 0.5f);

                // This is how much the scroll bar can actually pass; at the top 0, at the bottom textLogScrollBarUsableRange - textLogScrollBarLength.
                float scrollBarAmplitude = textLogScrollBarUsableRange - textLogScrollBarLength + 1;
                
                // This is how much the scroll bar has currently passed, with 0.0 at top of the scroll bar region,
                // and 1.0 at the bottom.
                float scrollBarPositionAlpha = ( textLogScrollBarPosRaw - textLogScrollBarPosOffset ) / scrollBarAmplitude;
                // The +1 in scrollBarAmplitude keeps the divisor at least 1 when the thumb fills
                // the track, where it would otherwise be 0.
                scrollBarPositionAlpha = Matf.ClampToZeroOneRange(scrollBarPositionAlpha);

                // E.g. a thumb halfway with a scrollable length of 635.5 targets a list scroll of
                // 317.75; the shown scroll then eases toward it at rate 20.
                textLogScrollPosListCoordinatesTarget = scrollBarPositionAlpha * textLogScrollBarContentLength;
				textLogScrollPosListCoordinates = Matf.InterpolateTowardsValue(textLogScrollPosListCoordinates, textLogScrollPosListCoordinatesTarget, realDeltaTime, 20f);

				float textLogUsableRegionOffsetLeft		= ru_tR.X + textOffsetFromRegionTopLeft.X;
				float textLogUsableRegionOffsetTop		= rl_tR.Y + textOffsetFromRegionTopLeft.Y;

				// The hit area runs from x 942 to 1260 - 25 - 10 = 1225, leaving out the scrollbar
				// and its gap.
				if (!textLogScrollBarGrabbed && mousePositionOnHud.X > textLogUsableRegionOffsetLeft && mousePositionOnHud.X < rl_tR.X - textLogScrollBarWidth - textLogScrollBarBufferLeft &&
				    mousePositionOnHud.Y > rl_tR.Y && mousePositionOnHud.Y < rl_bR.Y - 2)
				{
					// E.g. cursor y 180 with scroll 40: 180 - 115.5 + 40 = 104.5, /20 = 5.2, so
					// row 5. The int cast truncates toward zero, so y between 100 and 115.5 also
					// gives row 0.
					float realMouseOffset = mousePositionOnHud.Y - textLogUsableRegionOffsetTop + textLogScrollPosListCoordinates;

					int idAtCursor = (int)(realMouseOffset / textLogViewerTextYSpacing);

					if (idAtCursor > -1 && idAtCursor < this.textLogTitles.Length)
					{
						currentTextLogId = unlockedTextLogs[idAtCursor];
						currentTextLogRenderedId = idAtCursor;
					}
					else
					{
						currentTextLogId = -1;
						currentTextLogRenderedId = -1;
					}
				}
				else
				{
					currentTextLogId = -1;
					currentTextLogRenderedId = -1;
				}

				if (currentTextLogId > -1)
				{
					// A click on a row opens that log and plays a confirmation beep at the player.
					if (usageCheckMouseClick)
					{
						this.OnDisplayedTextLogChanged();

						ISoundPlayer sound = SoundManager.PlaySound(Program.Assets.sndBeepInteractionGo, gameController.playerCharacter.Position);
						sound.PositionOnListener = true;
					}
				}

				// Resting 350 ms on a row opens it once; textLogOpenedWithGamepadId stops the same
				// id from reopening each frame. The timer is only restarted on gamepad paths.
				if (currentTextLogId > -1 && this.timerSinceStoppedOnListEntry.ElapsedMilliseconds > 350 && this.textLogOpenedWithGamepadId != currentTextLogId)
				{
					this.OnDisplayedTextLogChanged();

					this.textLogOpenedWithGamepadId = currentTextLogId;
				}

				mousePosPrev = this.mousePositionOnHud;
			}

			// Once the viewer has fully faded out, the shown log is cleared and the typing sound
			// is stopped.
			if (previousTextlogAlpha > 0 && textLogAlpha == 0)
			{
				currentTextLogText = null;
				currentTextLogVisibleLetter = 0;
				currentTextLogVisibleLetterF = 0;
				currentTextLogVisibleLetterPrev = 0;

				currentTextLogTitle = null;
				currentTextLogTitleVisibleLetter = 0;
				currentTextLogTitleVisibleLetterF = 0;
				currentTextLogVisibleLetterPrev = 0;

				if (sndPlayerCharacterAppear != null)
				{
					sndPlayerCharacterAppear.FadeOutAndRemove(0.03f);
					sndPlayerCharacterAppear = null;
				}
			}

			if (currentTextLogText != null)
			{
				// The text types out at 120 letters per second, so 600 letters take 5 seconds. The
				// loop sound plays until the float counter reaches the length, while the drawn
				// count stays capped at Length-1.
				if (currentTextLogVisibleLetterF < currentTextLogText.Length)
				{
					if (sndPlayerCharacterAppear == null)
					{
						sndPlayerCharacterAppear = SoundManager.PlaySound(sndTextCharacterAppearLoop);
						sndPlayerCharacterAppear.PositionOnListener = true;
					}

					currentTextLogVisibleLetterF += realDeltaTime * 120;
					currentTextLogVisibleLetter = Math.Min((int)currentTextLogVisibleLetterF, currentTextLogText.Length - 1);
				}
				else
				{
					if (sndPlayerCharacterAppear != null)
					{
						sndPlayerCharacterAppear.FadeOutAndRemove(0.1f);
						sndPlayerCharacterAppear = null;
					}
				}

				if (currentTextLogTitle != null && currentTextLogTitleVisibleLetterF < currentTextLogTitle.Length)
				{
					currentTextLogTitleVisibleLetterF += realDeltaTime * 30;
					currentTextLogTitleVisibleLetter = Math.Min((int)currentTextLogTitleVisibleLetterF, currentTextLogTitle.Length - 1);
				}
			}

			blurriness.SetValue(Alpha);

			// Cosine ease of Alpha: 0 → 0, 0.5 → 0.5, 1 → 1. It adds up to 0.85 vignette and a
			// camera Z offset of up to 200.
			float conjunction = (1 - (float)Math.Cos(Alpha * Math.PI)) / 2;
			gameController.vignetteFader.FadeAlphaAddition = conjunction * 0.85f;
			gameController.camera.ZOffsetAddition = conjunction * 200;

			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				// With a gamepad, the thumbsticks are swapped and both drive the mouse only in the
				// text log viewer; menu bindings stay on for any overlay except the statue log.
				bool activateUIBindings = isAnyLogVisibleNow && !statueLogVisible;
				input.GamepadSettings.FlipThumbsticks = textLogVisible && !statueLogVisible;
				input.GamepadSettings.UseBothThumbsticksForMouse = textLogVisible && !statueLogVisible;
				input.GamepadSettings.UseMenuBindings = activateUIBindings;
			}

			// Play sounds when map is toggled via the Swapper key
			if (portableMapPresent && !textLogVisible && !statueLogVisible && !IsTeleportInteractionEnabled &&
			    gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && gameController.IsPdaUsable)
			{
				if (keyboard.IsJustPressed(Program.Assets.keyQuickShowHideMap))
				{
					// Map enter sound
					ISoundPlayer sound = SoundManager.PlaySound(Program.Assets.sndPdaEnterBeep, Position);
					sound.PositionOnListener = true;
				}
				else if (keyboard.IsJustReleased(Program.Assets.keyQuickShowHideMap))
				{
					// Map exit sound
					ISoundPlayer sound = SoundManager.PlaySound(Program.Assets.sndPdaExitBeep, Position);
					sound.PositionOnListener = true;
				}
			}

			// Glitch FX
			gameController.audioWatcherFXIntensity = GlitchFxAmount;

			// Second restore path, for cases the map branch above does not reach, e.g. a log
			// closing: the mouse goes back and control returns to the player as soon as the HUD is
			// fully transparent.
			if (this.isMousePosSaved && Alpha == 0f)
			{
				InputManager.GetInput(0).SetMousePositionOnNormalizedViewportCoordinates(mousePosWhenEnteringPda);

				if (gameController.playerCharacter != null)
				{
					gameController.playerCharacter.IsCameraControllable = true;
					gameController.playerCharacter.CanUseSwapperDevice = true;
					this.isMousePosSaved = false;
				}
			}

			gameController.oneMinusPdaAlpha = 1f - Alpha;

			if(PrivateConfig.TestDataCollectionEnabled)
			{
				// While a text or statue log is mostly visible, viewing time adds up and is
				// reported once it passes 5 seconds, tagged with currentAnyLogId.
				if (textLogAlpha > 0.5f || GlitchFxAmount > 0.5f)
				{
					this.timeSinceLastTestdataLogged += realDeltaTime;
					if (this.timeSinceLastTestdataLogged > 5f)
					{
						new TestDataTime(currentAnyLogId.ToStringInvariant(), this.timeSinceLastTestdataLogged, TestDataTimeType.TextLogOpenedTime);

						this.timeSinceLastTestdataLogged = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Wrap widths in HUD units for a given projection width; at 1280 they are 1920 for statue
		/// logs, 1396 for log text and 704.8 for log titles.
		/// </summary>
		private float StatueLogW
		{
			get
			{
				return TE.Globals.RenderWindow.ProjectionSize.X * 1.5f;
			}
		}
		private float TextLogW
		{
			get
			{
				return TE.Globals.RenderWindow.ProjectionSize.X * 1.2f - 140;
			}
		}
		private float TextLogTitleW
		{
			get
			{
				return TE.Globals.RenderWindow.ProjectionSize.X * 0.55f * 1.2f - 140;
			}
		}
	
		/// <summary>
		/// Renders only from state prepared in Update: the map panel, the text log viewer, the
		/// statue log, then the cursor on top. Colours are scaled by Alpha and the controller's
		/// FadeValue, so everything fades together.
		/// </summary>
		public override void Draw()
		{
			if (Alpha == 0f) { return; }
			
			ColorF colorMap			= COLOR_HUD;
			colorMap.A				= colorMap.A * (Alpha * gameController.FadeValue);

			ColorF colorTextLog		= COLOR_HUD;
			colorTextLog.A			= Alpha * 0.8f * gameController.FadeValue;

			float textSizeRegular = 0.6f;

			font.SetCorrection(true);	// HACK Because of this, it's ugly that this method is called exclusively in Draw(). Since Beta it's called in Update() too by now...

			// Process map for rendering
			Vector3D playerPosRotated = PlayerPosOnMap;
			playerPosRotated.RotateZ(MapAngle);
			Vector3D mapOffset = mapCenterOffset + mapScrolledPos - playerPosRotated;

			// Draw uses the eased cursor rather than the raw mouse.
			Vector2D mousePosOnHudPoint = cursorPosition;
			
			/**
			 * Render map
			 */
			if (mapAlpha > 0)
			{
				float mapAlphaModifiedFinal = Alpha * gameController.FadeValue * mapAlpha;

				ColorF colorPDAScreenLessAlpha		= colorMap;
				colorPDAScreenLessAlpha.A			= colorPDAScreenLessAlpha.A * (.3f * mapAlpha);

				// In teleporter mode the lower strip shows the teleport text shifted 35 units
				// right, with a spinning icon in the gap.
				bool isSnappingToTeleportMachineInsteadOfPlayer = TeleportInteractionSource != null;
				
				float xLeftLowerDescription = ll_tL.X + textOffsetFromRegionTopLeft.X;
				ColorF colorLowerLeftText = colorTextLog * mapAlpha;
				colorLowerLeftText.A = colorLowerLeftText.A * 0.8f;
				font.DrawString(
					isSnappingToTeleportMachineInsteadOfPlayer ? strTeleportMapDescription : strMapDescription,
						xLeftLowerDescription +(isSnappingToTeleportMachineInsteadOfPlayer?35:0),
						ll_tR.Y + textOffsetFromRegionTopLeft.Y,
					0f,
					colorLowerLeftText, textSizeRegular, textSizeRegular);
				if (isSnappingToTeleportMachineInsteadOfPlayer)
				{
					float textureScale = 0.5f;
					texTeleportMapIcon.Draw(xLeftLowerDescription + 14,
					                        ll_tR.Y + textOffsetFromRegionTopLeft.Y + 10,
						                     0, mapIconAngle, textureScale, textureScale, new ColorF(1,1,1, 0.8f * mapAlphaModifiedFinal), BlendingMode.Invert);
				}


				// Scissor edges as fractions of the projection size, e.g. 40/1280 = 0.03125 on the
				// left, so map drawing stays inside the panel.
				float mapScissorLeft = map_lu_tL.X / TE.Globals.RenderWindow.ProjectionSize.X;
				float mapScissorBottom = map_lu_tL.Y / TE.Globals.RenderWindow.ProjectionSize.Y;
				float mapScissorRight = map_lu_bR.X / TE.Globals.RenderWindow.ProjectionSize.X;
				float mapScissorTop = map_lu_bR.Y / TE.Globals.RenderWindow.ProjectionSize.Y;

				GraphicsManager.Core.SetAndEnableScissorTest(new Vector2D(mapScissorLeft, mapScissorBottom), new Vector2D(mapScissorRight, mapScissorTop));

				float mapAlphaLocal = mapAlphaModifiedFinal;


				float clampAllBy = 5;

				#region Map offset clamping

				Vector2D finalOffset = -mapOffset.ToVector2D(); // Make this effect an offset to MapRenderer's coordinate system origin.

				// The panel inset by 5 on each side, moved by -mapOffset into MapRenderer's own
				// origin.
				mapRenderBounds.Left = map_lu_tL.X + clampAllBy + finalOffset.X;
				mapRenderBounds.Top = map_lu_tL.Y + clampAllBy + finalOffset.Y;
				mapRenderBounds.Right = map_lu_bR.X - clampAllBy + finalOffset.X;
				mapRenderBounds.Bottom = map_lu_bR.Y - clampAllBy + finalOffset.Y;

				#endregion
				

				// Same filter as MagnetUpdaterMap, so only magnet-bearing room types are drawn in
				// teleporter mode.
				MapRenderableObjectType onlyThisType = this.TeleportInteractionSource == null ? (MapRenderableObjectType)int.MaxValue : MapRenderableObjectType.ConnectedRoom;
				
				// The angle is negated for the renderer; the hovered item is scaled by the sine
				// pulse, 1 plus 0.3 times the sine value.
				MapRenderer.RenderMap(colorMap, colorTextLog, mapAlphaLocal, mapAlphaModifiedFinal, PlayerPosOnMap, mapOffset, mapCurrentRoomId, -MapAngle, onlyThisType, mapItemHoverSineWaveGenerator.Value * 0.3f + 1f, currentMapHoveredItem, mapRenderBounds, this.deltatime);


				font.SetCorrection(true);

				ColorF colorDynamic;
				float textSize;

				if (currentMapHoveredItemDescription != null)
				{
					Vector2D mouseOffset = new Vector2D(30,30);

					TextAlignment alignment = TextAlignment.TopLeft;
					colorDynamic = colorLowerLeftText;
					float boost = 1.5f;
					colorDynamic.R *= boost; colorDynamic.B *= boost;
					colorDynamic.A = Alpha * gameController.FadeValue * hoveredItemDescriptionAlpha;

					float hoveredItemWidth = font.GetWidth(currentMapHoveredItemDescription);

					// The tooltip sits 30 units right and below the mouse and is pulled left if it
					// would pass the screen edge. E.g. width 1280, x 1200 and text width 200: 1280
					// - 1200 - 160 = -80, so x becomes 1120.
					float xtemp = mousePositionOnHud.X + mouseOffset.X;
					float diff = Math.Min(0, TE.Globals.RenderWindow.ProjectionWidth - xtemp - hoveredItemWidth * 0.8f);
					xtemp += diff;

					Vector3D hoveredItemDescriptionPos = new Vector3D(xtemp, mousePositionOnHud.Y + mouseOffset.Y, 0f);

					textSize = 0.45f;
					TextBgRenderHelper.RenderBgForText(font, currentMapHoveredItemDescription, alignment, hoveredItemDescriptionPos, new Vector2D(textSize, textSize), 0, colorDynamic.A);
					font.DrawString(currentMapHoveredItemDescription, hoveredItemDescriptionPos.X, hoveredItemDescriptionPos.Y, 0f, colorDynamic, textSize, textSize, 0f, alignment);
				}



				// Line thickness shrinks with window width: 1 at 1600 pixels, 2 at 800.
				float mapLineThickness = 1600f / TE.Globals.RenderWindow.Width;
				
				GraphicsManager.Core.DisableScissorTest();


				// Other map-related rendering

				// Render arrows indicating the edges that can be scrolled

				float markerOffset = 0;

				// Centre of the map panel, x (−600 + 620)/2 + 640 = 650 and y (−320 + 260)/2 + 360
				// = 330; arrows sit 50 units inside each edge.
				float xCenter	= (xOffsetL_Left + xOffsetR_Right) * 0.5f + xOffsetCenter;
				float yCenter	= (yOffsetLU_Top + yOffsetLU_Bottom) * 0.5f + yOffsetCenter;
				float scrollArrowSpawnMargin = 50;

				float mapScrollerScale = 1;
				
				ColorF scrollerColor = ColorF.White;

				if (leftMapScrollArrowAlpha > 0.01f)
				{
					float rotZ = 270;

					scrollerColor.A = leftMapScrollArrowAlpha * mapAlphaModifiedFinal;
					texMapScrollArrow.Draw(xOffsetL_Left + scrollArrowSpawnMargin + xOffsetCenter, yCenter, markerOffset, rotZ, mapScrollerScale, mapScrollerScale, scrollerColor, BlendingMode.Invert);
				}

				if (rightMapScrollArrowAlpha > 0.01f)
				{
					float rotZ = 90;

					scrollerColor.A = rightMapScrollArrowAlpha * mapAlphaModifiedFinal;
					texMapScrollArrow.Draw(xOffsetR_Right - scrollArrowSpawnMargin + xOffsetCenter, yCenter, markerOffset, rotZ, mapScrollerScale, mapScrollerScale, scrollerColor, BlendingMode.Invert);
				}

				if (topMapScrollArrowAlpha > 0.01f)
				{
					float rotZ = 0;

					scrollerColor.A = topMapScrollArrowAlpha * mapAlphaModifiedFinal;
					texMapScrollArrow.Draw(xCenter, yOffsetLU_Top + scrollArrowSpawnMargin + yOffsetCenter, markerOffset, rotZ, mapScrollerScale, mapScrollerScale, scrollerColor, BlendingMode.Invert);
				}

				if (bottomMapScrollArrowAlpha > 0.01f)
				{
					float rotZ = 180;

					scrollerColor.A = bottomMapScrollArrowAlpha * mapAlphaModifiedFinal;
					texMapScrollArrow.Draw(xCenter, yOffsetLU_Bottom - scrollArrowSpawnMargin + yOffsetCenter, markerOffset, rotZ, mapScrollerScale, mapScrollerScale, scrollerColor, BlendingMode.Invert);
				}

				textSize = .650f;

				string roomNameToDraw = gameController.CurrentRoomName;

				if (roomNameToDraw != null)
				{
					colorDynamic = colorTextLog * mapAlpha;
					colorDynamic.A = colorDynamic.A * 0.8f;
					Vector3D roomDescriptionPos = new Vector3D(map_lu_tR.X - 30, map_lu_tL.Y + 30, 0f);

					TextBgRenderHelper.RenderBgForText(font, roomNameToDraw, TextAlignment.TopRight, roomDescriptionPos, new Vector2D(textSize, textSize), 0, colorDynamic.A);
					font.DrawString(roomNameToDraw, roomDescriptionPos.X, roomDescriptionPos.Y, 0f, colorDynamic, textSize, textSize, 0f, TextAlignment.TopRight, BlendingMode.Invert);
				}


				// Render the count of collected orbs.
				colorDynamic = GameGlobals.COLORF_ORB;
				colorDynamic.A = Alpha * gameController.FadeValue * mapAlpha;
				// The projection-size term is multiplied by 0, so the orb count sits at x 40 + 30
				// = 70, level with the room name at the top right.
				Vector3D descPosLeft = new Vector3D(TE.Globals.RenderWindow.ProjectionSize.X * 0.5f * 0 + map_lu_tL.X + 30, map_lu_tL.Y + 30, 0f);

				int curOrbs = ProfileManager.CurrentProfile.OrbsCollected;
				roomNameToDraw = strOrbs.Text.Replace("{count}", curOrbs.ToStringInvariant());

				TextBgRenderHelper.RenderBgForText(font, roomNameToDraw, TextAlignment.TopLeft, descPosLeft, new Vector2D(textSize, textSize), 0, colorDynamic.A);
				font.DrawString(roomNameToDraw, descPosLeft.X, descPosLeft.Y, 0f, colorDynamic, textSize, textSize, 0f, TextAlignment.TopLeft, BlendingMode.Invert);

				// Border
				LineRenderHelper.DrawLineQuadVertices(map_lu_tL, map_lu_tR, map_lu_bR, map_lu_bL, mapLineThickness, colorPDAScreenLessAlpha);
				LineRenderHelper.DrawLineQuadVertices(map_ll_tL, map_ll_tR, map_ll_bR, map_ll_bL, mapLineThickness, colorPDAScreenLessAlpha);
			}

			/**
			 * Render logs
			 */
			if (textLogAlpha > 0)
			{
				float textLogLineThickness = 1600f / TE.Globals.RenderWindow.Width;
				
				// Log frames use 0.3 of the HUD alpha, scaled by the viewer's fade.
				colorMap.A						= colorMap.A * (0.3f * textLogAlpha);

				textSizeRegular	= 0.6f;

				// Render log frames
				LineRenderHelper.DrawLineTriangleVertices(lu_tL, lu_tR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(lu_tR, lu_bR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(lu_bR, lu_bL, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(lu_bL, lu_tL, textLogLineThickness, colorMap);

				LineRenderHelper.DrawLineTriangleVertices(ll_tL, ll_tR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ll_tR, ll_bR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ll_bR, ll_bL, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ll_bL, ll_tL, textLogLineThickness, colorMap);

				LineRenderHelper.DrawLineTriangleVertices(ru_tL, ru_tR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ru_tR, ru_bR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ru_bR, ru_bL, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(ru_bL, ru_tL, textLogLineThickness, colorMap);

				LineRenderHelper.DrawLineTriangleVertices(rl_tL, rl_tR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(rl_tR, rl_bR, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(rl_bR, rl_bL, textLogLineThickness, colorMap);
				LineRenderHelper.DrawLineTriangleVertices(rl_bL, rl_tL, textLogLineThickness, colorMap);

				// Render scrollbar for log list
				float xTextLogScrollBarBarThickStart = rl_tR.X - textLogScrollBarWidth;
				float xTextLogScrollBarBarThickCenter = rl_tR.X - textLogScrollBarWidth * 0.5f;
				float yTextLogScrollBarBarHalfHeight = textLogScrollBarLength * 0.5f;

				// The thumb is full brightness while grabbed, 0.9 when hovered and 0.8 otherwise.
				var color = colorMap * (textLogScrollBarGrabbed ? 1f : textLogScrollBarHovered ? 0.9f : 0.8f);

				Vector2D scrollBarPos1 = new Vector2D(xTextLogScrollBarBarThickStart, textLogScrollBarPosRaw - yTextLogScrollBarBarHalfHeight);
				Vector2D scrollBarPos2 = new Vector2D(rl_tR.X, textLogScrollBarPosRaw - yTextLogScrollBarBarHalfHeight);
				Vector2D scrollBarPos3 = new Vector2D(rl_tR.X, textLogScrollBarPosRaw + yTextLogScrollBarBarHalfHeight);
				Vector2D scrollBarPos4 = new Vector2D(xTextLogScrollBarBarThickStart, textLogScrollBarPosRaw + yTextLogScrollBarBarHalfHeight);

				GraphicsManager.Core.DrawQuad(scrollBarPos1, scrollBarPos2, scrollBarPos3, scrollBarPos4, color);

				// Text log user instructions write
				float xPos = ll_tL.X + textOffsetFromRegionTopLeft.X;
				
				colorMap = colorTextLog * textLogAlpha;
				var colorText = colorMap;
				colorText.A = colorText.A * 0.8f;
				
				// Render left column
				font.DrawString(strLogviewerHelp, xPos, ll_tR.Y + textOffsetFromRegionTopLeft.Y, 0f, colorText, textSizeRegular, textSizeRegular);
				
				// Render right column, text viewer title
				xPos = ru_tR.X + textOffsetFromRegionTopLeft.X;
				font.DrawString(strLogviewerTitle, xPos, ru_tR.Y + textOffsetFromRegionTopLeft.Y, 0f, colorMap, textSizeRegular, textSizeRegular);

				// Render right column, text viewer scrollbar arrows
				float scrollArrowOffsetFromBottom = 15;

				float arrowScale = 0.4f;

				color *= 1.2f;

			   // Arrow marks 15 units inside each end of the thumb, the lower one turned 180
			   // degrees.
			   texLogviererScrollbarArrow.Draw(xTextLogScrollBarBarThickCenter,
				                                textLogScrollBarPosRaw - yTextLogScrollBarBarHalfHeight + scrollArrowOffsetFromBottom, 0, 0,
				                                arrowScale, arrowScale,
				                                color, BlendingMode.Invert);

				texLogviererScrollbarArrow.Draw(xTextLogScrollBarBarThickCenter,
				                                textLogScrollBarPosRaw + yTextLogScrollBarBarHalfHeight - scrollArrowOffsetFromBottom, 0, 180,
				                                arrowScale, arrowScale,
				                                color, BlendingMode.Invert);

				// Render text viewer region
				float rl_tR_X_PX = 2 + rl_tL.X;
				float rl_tR_Y_PX = 2 + rl_tL.Y;

				float xscissorStart = (rl_tR_X_PX) / TE.Globals.RenderWindow.ProjectionSize.X;
				float yscissorStart = (rl_tR_Y_PX) / TE.Globals.RenderWindow.ProjectionSize.Y;
				float xscissorSize  = (rl_bR.X - textLogScrollBarWidth) / TE.Globals.RenderWindow.ProjectionSize.X;
				float yscissorSize  = (rl_bR.Y - 2) / TE.Globals.RenderWindow.ProjectionSize.Y;

				GraphicsManager.Core.SetAndEnableScissorTest(new Vector2D(xscissorStart, yscissorStart), new Vector2D(xscissorSize, yscissorSize));

				// Render scrolled list entries
				int numUnlockedLogs = this.textLogTitles.Length;
				float rootPosListItems = rl_tR.Y + textOffsetFromRegionTopLeft.Y - this.textLogScrollPosListCoordinates;
				for (int i = 0; i < numUnlockedLogs; i++)
				{
					string itemTitle = this.textLogTitles[i];
					
					const int clipCount = 25;
					int itemLen = itemTitle.Length;
					// Titles longer than 25 characters keep 22 and get "...", 25 characters in
					// total.
					if (itemLen > clipCount)
					{
						itemTitle = itemTitle.Substring(0, clipCount - 3) + "...";
					}
					
					// The row under the cursor is drawn at full opacity and 1.1 times as wide.
					if (i == currentTextLogRenderedId)
					{
						ColorF colorHoveredEntry;
						colorHoveredEntry = colorTextLog;
						colorHoveredEntry.A = Alpha * textLogAlpha * gameController.FadeValue;

						float hoverWidthSizeBoost = 1.1f;

						font.DrawString(itemTitle, xPos, rootPosListItems + i * textLogViewerTextYSpacing, 0f, colorHoveredEntry, textSizeRegular * hoverWidthSizeBoost, textSizeRegular, 0f, TextAlignment.TopLeft);
					}
					else
					{
						font.DrawString(itemTitle, xPos, rootPosListItems + i * textLogViewerTextYSpacing, 0f, colorMap, textSizeRegular, textSizeRegular);
					}
				}

				GraphicsManager.Core.DisableScissorTest();

				// Text log text write into the Log Viewer
				xPos = lu_tL.X + textOffsetFromRegionTopLeft.X;
				rootPosListItems = lu_tL.Y + textOffsetFromRegionTopLeft.Y;

				if (currentTextLogTitle != null)
				{
					// The title is drawn at double size, 7 units left of the text column,
					// revealing only the letters typed so far.
					font.DrawString(currentTextLogTitle, xPos - 7, rootPosListItems, 0f, colorMap, textSizeRegular * 2f, textSizeRegular * 2f, 0f,
					                TextAlignment.TopLeft, BlendingMode.Default,
					                Math.Min(currentTextLogTitle.Length, currentTextLogTitleVisibleLetter));
				}

				if (currentTextLogText != null)
				{
					// The body starts 2.5 rows (50 units) below the title's top, plus 1.2 times
					// any title height beyond two line heights.
					float titleLength = font.GetHeight(currentTextLogTitle) - font.LineHeight * 2f;

					font.DrawString(currentTextLogText, xPos, rootPosListItems + titleLength * 1.2f + textLogViewerTextYSpacing * 2.5f, 0f, colorMap, textSizeRegular, textSizeRegular, 0f,
					                TextAlignment.TopLeft, BlendingMode.Default,
					                currentTextLogVisibleLetter);
				}
			}

			/**
			 * Render Statue Log
			 */
			if (GlitchFxAmount > 0)
			{
				textSizeRegular = 0.6f;

				// Randomized log text
				ColorF statueLogTextColor = ColorF.White;
				statueLogTextColor.A = colorTextLog.A * GlitchFxAmount;

				float xPos = lu_tL.X + textOffsetFromRegionTopLeft.X;
				float rootPosListItems = lu_tL.Y + textOffsetFromRegionTopLeft.Y;
				
				if (currentStatueLogTitle != null && currentStatueLogTitle.Length > 0)
				{
					font.DrawString(currentStatueLogTitle, xPos - 7, rootPosListItems, 0f, statueLogTextColor, textSizeRegular * 2f, textSizeRegular * 2f, 0f,
					                TextAlignment.TopLeft, BlendingMode.Default,
					                Math.Min(currentStatueLogTitle.Length, currentStatueLogTitleVisibleLetter));
				}

				// Centred on screen and moved up by a quarter of the text's height.
				Vector2D statueLogTextCenter = TE.Globals.RenderWindow.ProjectionSize * 0.5f;
				statueLogTextCenter.Y -= textYOffset;

				if (currentStatueLogText != null)
				{
					font.DrawString(currentStatueLogText, statueLogTextCenter.X, statueLogTextCenter.Y, 0, statueLogTextColor, textSizeRegular, textSizeRegular, 0f,
					                TextAlignment.Center, BlendingMode.Default,
					                Math.Min(currentStatueLogText.Length - 1, currentStatueLogVisibleLetter));
				}
			}

			/**
			 * Render cursor above everything
			 */
			float customCrosshairSize = .5f;

			// When the mouse has priority, the position is read fresh at draw time, so the cursor
			// is not a frame behind.
			if (updateCursorDirectly)
			{
				input.UpdateMousePos();

				mousePosOnHudPoint = GraphicsManager.Camera.MouseToHudPoint(mouse.Position);
			}

			texMouseCursor.Draw(mousePosOnHudPoint.X + 3, mousePosOnHudPoint.Y + 3, 0, 0, customCrosshairSize, customCrosshairSize,
			                    new ColorF(1,1,1, Alpha * gameController.FadeValue - GlitchFxAmount * (1 - Math.Max(mapAlpha, textLogAlpha)) ),
								BlendingMode.Invert);

			// Render cursor PRO-reminder for gamepad
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				ColorF gamepadCursorHelperColor = ColorF.DodgerBlue;
				// Capped at 1 even when the map and text log fades overlap.
				float gamepadCursorHelperSize = Math.Min(mapAlpha + textLogAlpha, 1f); // Keeps it at 1f if it was not already at 1f.
				gamepadCursorHelperColor.A = .57f * gamepadCursorVisibilityHelperSize * gamepadCursorHelperSize;

				float gamepadCursorHelperSizeMultiplier = 25f * gamepadCursorVisibilityHelperSize * gamepadCursorHelperSize;

				texGlow.Draw(mousePosOnHudPoint.X + 19, mousePosOnHudPoint.Y - 7, 0, 45, gamepadCursorHelperSizeMultiplier, gamepadCursorHelperSizeMultiplier, gamepadCursorHelperColor, BlendingMode.Invert);
			}
		}
		
		/// <summary>
		/// Rebuilds textLogTitles with one slot per unlocked log, but fills it only while the
		/// viewer is at least partly visible; the keys are the id plus "title".
		/// </summary>
		public override Entity GetCopy()
		{
			int numUnlockedLogs = unlockedTextLogs.Count;
			textLogTitles = new string[numUnlockedLogs];

			if (textLogAlpha > 0f) // Don't refresh list if not required.
			{
				for (int i = 0; i < numUnlockedLogs; i++)
				{
					textLogTitles[i] = TranslationManager.Get(unlockedTextLogs[i].ToStringInvariant() + TEXTLOG_TITLE_TRANSLATION_KEY_BASE);
				}
			}

			return base.GetCopy();
		}

		public override void Remove()
		{
			// Unhooks the binding event added in the constructor, so a removed HUD stops
			// rebuilding texts.
			InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;

			base.Remove();
		}

		public void SetMapScrollBounds(float Left, float Top, float Right, float Bottom)
		{
			mapScrollBounds.Left	= Left;
			mapScrollBounds.Top		= Top;
			mapScrollBounds.Right	= Right;
			mapScrollBounds.Bottom	= Bottom;
		}



		/// <summary>
		/// Generates the required textures. Must be run after a profile change, easiest when accompanying the PDA object.
		/// </summary>
		public void GenerateMap()
		{
			// Also run on every renderer resize, through the callback set in the constructor.
			MapRenderHelper.GenerateMapGeometry(COLOR_HUD,
			                                    2,
			                                    gameController.CurrentRoomId);
		}
		public void GenerateMapObstacles()
		{
			MapRenderHelper.GenerateMapGeometryObstacle();
		}
		
		/// <summary>
		/// Showing a statue log hides the text log viewer and the map.
		/// </summary>
		public void ShowStatueLog()
		{
			this.statueLogVisible	= true;
			this.textLogVisible		= false;
			IsMapVisible			= false;
		}

		public void ShowStatueLog(float id)
		{
			// For id 49 no translation is used: a 40×17 block of random characters from code 58 up
			// to, but not including, 90 (Random.Next's upper bound is exclusive). Rows are joined
			// by '\n' with none after the last, and the block is wrapped in quotes, 698 characters
			// in all.
			if (id == 49)
			{
				int bitSmallerFirstI	= 58;
				int actualFirstI		= 90;
				int w					= 40;
				int h					= 17;

				StringBuilder sb = new StringBuilder(w * (h + 1) + 2);

				sb.Append('\"');

				for (int y = 0; y < h; y++)
				{
					for (int x = 0; x < w; x++)
					{
						sb.Append((char)Matf.Random.Next(bitSmallerFirstI, actualFirstI));
					}

					if (y < h - 1)
					{
						sb.Append('\n');
					}
				}

				sb.Append('\"');
				
				currentStatueLogText = sb.ToString();
			}
			else
			{
				// Other ids are upper-cased translations wrapped to StatueLogW.
				currentStatueLogText = TranslationManager.Get(id.ToStringInvariant()).ToUpperInvariant();
				
				currentStatueLogText = GetAutoNewLinedText(currentStatueLogText, this.StatueLogW);
			}

			// Computed after the text is final, since it depends on the wrapped height.
			textYOffset = font.GetHeight(currentStatueLogText) * 0.25f;

			ShowStatueLog();

			OnAnyLogIdChanged(id);

			this.timeSinceLastTestdataLogged = 0;
		}

		public void HideWatcherLog()
		{
			this.statueLogVisible = false;
			
			OnAnyLogIdChanged(-1);
		}

		public void ShowTextLogList()
		{
			// With a gamepad, the cursor jumps to the first row's magnet and the dwell timer
			// restarts.
			this.textLogVisible = true;

			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				this.timerSinceStoppedOnListEntry.Restart();
				mousePositionOnHud = cursorPosition = magnetHelperLog.SnapToMagnet(0);
			}

			if (!isTextLogTitlesInitialized)
			{
				InitTextLogList();
				isTextLogTitlesInitialized = true;
			}
		}

		/// <summary>
		/// Opens the viewer straight on one log. Magnets are activated and rebuilt first, so the
		/// row positions exist before snapping. index is the id's place in the sorted list, and
		/// with a gamepad the snap relies on the id being unlocked.
		/// </summary>
		public void ShowTextLog(float floatId)
		{
			SoundManager.PlaySound(Program.Assets.sndPdaEnterBeep, this.Position);

			ShowTextLogList();

			magnetHelperLog.Activate(0);
			magnetHelperLog.RebuildList();

			currentTextLogId = floatId;
			int index = this.unlockedTextLogs.IndexOf(floatId);
			
			// The ID we received has been unlocked! Open it directly.
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				magnetHelperLog.SnapToMagnet(logMagnetList[index]); // Will rebuild list!
			}

			// Marks the id as already opened, so resting on its row does not reopen it.
			this.textLogOpenedWithGamepadId = floatId;

			OnDisplayedTextLogChanged();
			OnAnyLogIdChanged(floatId);

			this.timeSinceLastTestdataLogged = 0;
		}

		public void HideTextLog()
		{
			this.textLogVisible	= false;
			OnAnyLogIdChanged(-1);

			// Clears the log helper's cursor, so a later opening starts fresh.
			this.magnetHelperLog.ResetCursorPosition();
		}

		/// <summary>
		/// Sets the font correction first, so widths are measured the same way Draw renders them.
		/// </summary>
		private string GetAutoNewLinedText(string text, float maxLineWidth)
		{
			font.SetCorrection(true);
			return StringHelper.GetAutoNewLinedText(font, text, maxLineWidth);
		}

		/// <summary>
		/// Rebuilds the unlocked ids from the profile: each story key is the story header followed
		/// by a number, which is parsed as a float. E.g. the header followed by "12.5" gives 12.5.
		/// The result is sorted ascending.
		/// </summary>
		private void InitTextLogList()
		{
			unlockedTextLogs.Clear();
			IEnumerable<ProgressKey> progressKeys = ProfileManager.CurrentProfile.ProgressKeys;
			
			foreach (ProgressKey key in progressKeys)
			{
				if (IsProgressKeyStoryKey(key.WordKey))
				{
					string numericalPart = key.WordKey.Substring(this.progressKeyHeaderStoryLength);
					float progressKeyAsId = ValueTypeStringConverter.Float(numericalPart);

					unlockedTextLogs.Add(progressKeyAsId);
				}
			}
			
			unlockedTextLogs.Sort();
		}

		private bool IsProgressKeyStoryKey(string key)
		{
			return key.StartsWith(Profile.progressKeyHeaderStory);
		}

		/// <summary>
		/// Loads the text and title for currentTextLogId; ids below 100 are upper-cased. Both are
		/// wrapped to their widths, and the letter counters are reset so the typing effect starts
		/// again.
		/// </summary>
		private void OnDisplayedTextLogChanged()
		{
			currentTextLogText				= TranslationManager.Get(currentTextLogId.ToStringInvariant() ?? "");
			
			if (currentTextLogId < 100)
			{
				currentTextLogText = currentTextLogText.ToUpperInvariant();
			}
			
			currentTextLogText				= GetAutoNewLinedText(currentTextLogText, TextLogW);

			currentTextLogTitle				= TranslationManager.Get(currentTextLogId.ToStringInvariant() + TEXTLOG_TITLE_TRANSLATION_KEY_BASE);
			currentTextLogTitle				= GetAutoNewLinedText(currentTextLogTitle, TextLogTitleW);

			currentTextLogVisibleLetter		= 0;
			currentTextLogVisibleLetterF	= 0;
			currentTextLogVisibleLetterPrev	= 0;

			currentTextLogTitleVisibleLetter		= 0;
			currentTextLogTitleVisibleLetterF		= 0;
		}

		/// <summary>
		/// Rebuilds help and description texts with the names of the current bindings. The teleport
		/// text names gamepad shoulders or the interact key, depending on whether a gamepad is
		/// connected when this runs.
		/// </summary>
		void OnInputBindingsChanged()
		{
			strLogviewerHelp = TranslationManager.Get("pda_logviewerhelp").Replace("{key}", InputManager.ConvertBindedInputToString((KeyOrButton)Program.Assets.keyShowTextlogs));
			strLogviewerHelp = strLogviewerHelp.Replace("{key2}", InputManager.ConvertBindedInputToString(new KeyOrButton(GamepadButton.LeftShoulder)));
			strLogviewerHelp = strLogviewerHelp.Replace("{key3}", InputManager.ConvertBindedInputToString(new KeyOrButton(GamepadButton.RightShoulder)));

			strMapDescription = TranslationManager.Get("pda_mapdescription").Replace("{key}", InputManager.ConvertBindedInputToString(new KeyOrButton(GamepadButton.LeftShoulder)));
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				strTeleportMapDescription = TranslationManager.Get("pda_teleportmapdescription").Replace("{key}", InputManager.ConvertBindedInputToString(new KeyOrButton(GamepadButton.RightShoulder)));
				strTeleportMapDescription = strTeleportMapDescription.Replace("{key2}", InputManager.ConvertBindedInputToString(new KeyOrButton(GamepadButton.LeftShoulder)));
			}
			else
			{
				strTeleportMapDescription = TranslationManager.Get("pda_teleportmapdescription").Replace("{key}", InputManager.ConvertBindedInputToString((KeyOrButton)Program.Assets.KeyInteract));
			}
		}

		void OnAnyLogIdChanged(float newId)
		{
			currentAnyLogId = newId;
		}
		
		/// <summary>
		/// Keeps the unlocked list in step with the profile. An added story key is inserted once,
		/// with no duplicates; a removed one is taken out. The list is then sorted again, so row
		/// order always follows ascending ids.
		/// </summary>
		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			if (IsProgressKeyStoryKey(changeEvent.Key))
			{
				string numericalPart = changeEvent.Key.Substring(this.progressKeyHeaderStoryLength);
                float progressKeyAsId = ValueTypeStringConverter.Float(numericalPart);

				if (changeEvent.Existed)
				{
					if (!unlockedTextLogs.Contains(progressKeyAsId))
					{
						unlockedTextLogs.Add(progressKeyAsId);
					}
				}
				else
				{
					unlockedTextLogs.Remove(progressKeyAsId);
				}

				unlockedTextLogs.Sort();
			}
		}
	}
}
