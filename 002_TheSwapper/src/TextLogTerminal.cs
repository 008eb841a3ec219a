/*
 * Interactive terminal prop that gives out a text log and marks itself on the map until that log
 * is read. Init must run before Update does anything: it stores the single-player controller,
 * builds the trigger rectangle and three blue point lights, and restores whether the log was
 * already accessed. Before use, Update shows the on-screen and in-world prompts and dims the
 * lights while a living, grounded player is inside the rectangle, and it calls OnInteract on the
 * interact key. After use, Update tears down the prompts once.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using SteamManagedWrapper;
using TE;

#endregion

namespace TheSwapper
{
    [Editable( "TextLogTerminal", EditorImageName = "memory_terminal", Group = "Dynamic:Information", Info = "Used to display text logs." )]
    [Obfuscation( Feature = "properties renaming" )]
    public class TextLogTerminal : NormalMappedProp, IInitializable, IDontFlipXOnEditor, IMapRenderableObject
    {
        static readonly ITexture texMapIcon = GraphicsManager.GetTexture( "map_attentionicon" );
        static readonly TranslatedString strMapDescription = TranslationManager.GetWrapped( "map_memoryterminal" );



        #region Fields

        private GameControllerSingleplayer gameController;

        /// <summary>
        /// Set by OnInteract, or by Init from TextLogData.IsAccessed.
        /// </summary>
        private bool isInteracted = false;
        private bool hasFinishedInteraction = false;

        // collisions
        private OBRect2D collisionBoundingShape;

        // interaction indicator
        private UseIndicator indicator;
        private UseIndicatorInWorld indicatorInWorldKey;

        // lights
        private Light light1, light2, light3;
        /// <summary>
        /// A shared 0 to 1 level for the three lights. It eases toward 0 while the player stands in
        /// range and back toward 1 after they leave; light1 receives five times this value.
        /// </summary>
        private float lightIntensity = 0;
        private readonly int textKey = -1;

        // input
        readonly private KeyboardState keyboard = InputManager.GetInput( 0 ).KeyboardState;

        #endregion

        #region Editor Properties

        #endregion

        #region Calculated Properties

        [Editable( "IsNotAvailableOnMap", DefaultValue = false )]
        [System.ComponentModel.Category( "Console" )]
        public bool IsNotAvailableOnMap
        {
            // Backed by Info so the map code reads the same flag. Info must already exist, and the
            // constructor creates it.
            get { return Info.IsNotAvailableOnMap; }
            set { Info.IsNotAvailableOnMap = value; }
        }

        [Editable( "TextLogData" )]
        [System.ComponentModel.TypeConverter( typeof( System.ComponentModel.ExpandableObjectConverter ) )]
        [System.ComponentModel.Category( "Console" )]
        public TextLogData TextLogData { get; set; }

        #endregion

        #region Initializing and Deinitializing

        public TextLogTerminal() : base( GraphicsManager.GetShaderTexture( "memory_terminal" ) )
        {
            XScale = 1;
            YScale = 1;
            ShaderTextureObj.Scale = Scale;
            requiresUniqueId = true;

            Info = new MapRenderableObjectInfo();
            Info.MapRenderableObjectType = MapRenderableObjectType.Default;
            Info.Magnet = new Magnet();
            // Outside the editor, TextLogData stays null here. OnInteract, Init and
            // ShouldBeVisibleOnMap all read it, so it must be assigned before they run.
            if( Globals.inEditor )
                TextLogData = new TextLogData();
        }

        #endregion

        #region Updating
        public override void Update( float deltaTime, float realDeltaTime )
        {
            // A null controller, which means Init has not run, or a dead or missing player skips
            // straight to the light update.
            if( !isInteracted && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive )
            {
                BoundingShape.ZPos = 0;

                // The prompt appears only when the character reports IsSafelyOnGround and overlaps
                // the rectangle built in Init.
                if( gameController.playerCharacter.IsSafelyOnGround && gameController.playerCharacter.CollidesWith( collisionBoundingShape ) )
                {
                    // lights
                    lightIntensity = Matf.InterpolateTowardsValue( lightIntensity, 0, deltaTime, 3 );

                    // indicator
                    if( indicator == null )
                        indicator = new UseIndicator( gameController, "textlogterminal_press" );
                    else
                        indicator.FadeIn();

                    if( indicatorInWorldKey == null )
                    {
                        // Created only once. The offset (0, -65) is rotated by -ZAngle in radians
                        // so the hint stays 65 units along the terminal's own up axis when the
                        // prop is rotated. It is then shifted by 2 in Z.
                        indicatorInWorldKey = new UseIndicatorInWorld( gameController );
                        var offset = new Vector2D( 0, -65 );
                        offset.Rotate( -Matf.ToRadians( ZAngle ) );
                        indicatorInWorldKey.ZAngle = ZAngle;
                        indicatorInWorldKey.Position = Position + offset;
                        indicatorInWorldKey.ZPosition -= 2;
                    }

                    // IsJustPressed reacts only on the frame the key goes down; OnInteract also
                    // checks isInteracted itself.
                    if( keyboard.IsJustPressed( Program.Assets.KeyInteract ) )
                        OnInteract();

                    if( indicatorInWorldKey != null )
                        indicatorInWorldKey.FadeIn();
                }
                else
                {
                    if( indicator != null )
                    {
                        indicator.FadeOutAndRemove();
                        // The reference is dropped only once alpha reaches 0, so FadeOutAndRemove
                        // is called again every frame until then.
                        if( indicator.Alpha <= 0 )
                            indicator = null;
                    }

                    if( indicatorInWorldKey != null )
                        indicatorInWorldKey.FadeOut();

                    lightIntensity = Matf.InterpolateTowardsValue( lightIntensity, 1.0f, deltaTime, 3 );
                }

            }
            else if( !hasFinishedInteraction && isInteracted && gameController != null )
            {
                // Runs once after interaction: both prompts are told to fade out, and their
                // references are dropped immediately rather than after the fade.
                if( indicator != null )
                {
                    indicator.FadeOutAndRemove();
                    indicator = null;
                }
                if( indicatorInWorldKey != null )
                {
                    indicatorInWorldKey.FadeOutAndRemove();
                    indicatorInWorldKey = null;
                }

                hasFinishedInteraction = true;
            }



            // lights
            if( light1 != null )
            {
                // light1 being null means Init has not run. Init creates light2 and light3
                // together with light1.
                light1.Intensity = lightIntensity * 5f;
                light2.Intensity = lightIntensity;
                light3.Intensity = lightIntensity;
            }

            base.Update( deltaTime, realDeltaTime );
        }



        public override void Remove()
        {

            if( light1 != null )
                light1.Remove();
            if( light2 != null )
                light2.Remove();
            if( light3 != null )
                light3.Remove();

            base.Remove();
        }

        #endregion



        private void OnInteract()
        {
            if( !isInteracted )
            {
                bool newlyAdded;
                // A returned id above -1 means there is a log to show. Only then is it shown in
                // the PDA and the achievement checked.
                float textLogDataId = TextLogData.OnAccessed( this, gameController, out newlyAdded );

                if( textLogDataId > -1 )
                {
                    gameController.pdaHud.ShowTextLog( textLogDataId );
                    // The key comes from a dynamic value cast to string. A null or empty key skips
                    // both the achievement and the sound, which plays at three-quarter speed.
                    string achievementKey = ( string )TextLogData.AchievementKeyDynVal;
                    if( !string.IsNullOrEmpty( achievementKey ) )
                    {
                        Steam.SetAchievement( achievementKey );
                        var sound = SoundManager.Get( "item_acquired_orb" );
                        if( sound != null )
                        {
                            var player = SoundManager.PlaySound( sound );
                            player.PlaybackSpeed = 0.75f;
                        }
                    }
                }

                // The lights are removed whether or not a log was shown. isInteracted then blocks
                // any later call.
                light1.Remove();
                light2.Remove();
                light3.Remove();

                isInteracted = true;
            }
        }

        public void Init( GameControllerBase gameControllerThatInitializes )
        {
            gameController = ( GameControllerSingleplayer )gameControllerThatInitializes;

            // shape
            XScale = 1;
            YScale = 1;
            ShaderTextureObj.Scale = Scale;

            var sizeX = 380;
            var sizeY = 360;
            // A 380 by 360 rectangle centred on the prop's position, using half-size origins, and
            // rotated by ZAngle.
            collisionBoundingShape = new OBRect2D( XPosition, YPosition, sizeX, sizeY, sizeX * 0.5f, sizeY * 0.5f, 0, ZAngle );

            // lights
            float light1Radius = 0;
            float otherLightsRadius = 1;
            var colorLight = ColorF.DodgerBlue;
            // The offsets are in the prop's unrotated frame: x and y are scaled by Scale, while
            // light1's -50 in Z is not.
            var light1Position = new Vector3D( 0, -50 * Scale.Y, -50 );
            var light2Position = new Vector3D( -13 * Scale.X, -56 * Scale.Y, 0 );
            var light3Position = new Vector3D( -5 * Scale.X, -37 * Scale.Y, 0 );

            var hackAngle = -ZAngle;
            // Rotating by -ZAngle matches the indicator offset in Update, so the lights stay at
            // the same spot on a rotated prop.
            light1Position.RotateZ( hackAngle );
            light2Position.RotateZ( hackAngle );
            light3Position.RotateZ( hackAngle );

            light1 = new LightPoint( Position + light1Position, 140, colorLight, 5 );
            light2 = new LightPoint( Position + light2Position, light1Radius, colorLight, otherLightsRadius );
            light3 = new LightPoint( Position + light3Position, light1Radius, colorLight, otherLightsRadius );

            light1.WavingSpeed = 2;
            light2.WavingSpeed = 1.4f;
            light3.WavingSpeed = 1.0f;

            light1.WavingAmplitude = 0.3f;
            light2.WavingAmplitude = 0.3f;
            light3.WavingAmplitude = 0.3f;

            light1.affectsGetColorCalculations = false;
            light2.affectsGetColorCalculations = false;
            light3.affectsGetColorCalculations = false;

            light1.IlluminatesFog = false;
            light2.IlluminatesFog = false;
            light3.IlluminatesFog = false;

            light1.HasSpecular = false;

            // When the log was already accessed, the lights still exist but stay at intensity 0,
            // because lightIntensity only changes in Update's before-use branch.
            isInteracted = TextLogData.IsAccessed( this, gameController );
        }

        [Browsable( false )]
        public Vector2D RenderPosOnMap { get; set; }



        public void DrawOnMap( ref MapRenderableObjectRenderData data )
        {
            float alpha = data.color.A;

            // The icon is 0.3 times the map's scale multiplier. Alpha is tripled and capped at 1,
            // as in DoorMapIcon.DrawOnMap.
            float size = 0.3f * data.scaleMult;

            var color = new ColorF( 1, 1, 1, Math.Min( alpha * 3, 1.0f ) );

            Vector2D pos = RenderPosOnMap;

            var lightColor = ColorF.DodgerBlue;
            lightColor.A = color.A;

            // Drawn at the negated map angle, so the icon counters the map's rotation.
            texMapIcon.Draw( pos.X, pos.Y, 0, -data.mapAngle, size, size, color, BlendingMode.Default );
            lightColor.A = data.lightRingAlpha;
            MapRenderer.DrawLightRing( lightColor, pos, data.lightRingRadius );
        }

        [Browsable( false )]
        public string Description { get { return strMapDescription; } }

        [Browsable( false )]
        public MapRenderableObjectInfo Info { get; set; }

        [Browsable( false )]
        public bool ShouldBeVisibleOnMap { get { return !TextLogData.IsAccessed( this, gameController ) && !IsNotAvailableOnMap; } }

        /// <summary>
        /// Called by PropEditor et al if the user flipped XScale
        /// </summary>
        public void OnFlipXScale()
        {
        }

        [Browsable( false )]
        public bool IsXPosFlipped { get { return true; } }
    }
}
