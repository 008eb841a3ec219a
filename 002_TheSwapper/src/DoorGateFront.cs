/*
 * Animates a front gate whose two door panels slide apart when the player enters a collision
 * rectangle 0.8 times the size of the gate texture. Update starts Open on entry and shows a use
 * indicator. On exit it starts Close and fades the indicator out. It then steps doorState between
 * 1 (closed) and 0 (open), and that value sets the panel X positions. Init adds a waving light
 * when the current profile holds the progress key named by TargetLevelWordKey.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Obfuscation(Feature = "properties renaming")]
    public class DoorGateFront : DoorImpl, IInitializable
    {
		/// <summary>
		/// Init looks this key up in the current profile's general progress keys to decide whether
		/// to add the indicator light.
		/// </summary>
		[Description("The word key for the word that is collected in the level into which this door leads to.")]
		[Editable("TargetLevelWordKey", DefaultValue = null)]
		[Category("Door")]
		public string TargetLevelWordKey { get; set; }
		
        /// <summary>
        /// opening and closing are never both set by Open or Close; each sets one and clears the
        /// other.
        /// </summary>
        private bool opening;
        private bool closing;
        private readonly TE.KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        /// <summary>
        /// doorState units per second: opening from closed takes 0.5 s, and closing uses 0.8 of
        /// this (1.6 per second), taking about 0.625 s.
        /// </summary>
        private readonly float doorSpeed = 2f;
        /// <summary>
        /// Update clamps this to exactly 0 or 1 when an animation ends.
        /// </summary>
        private float doorState = 1f; // 0..1
        private readonly IShaderTexture texDoor = GraphicsManager.GetShaderTexture("door_gate_front_door", true);
        private ShaderTextureRenderData tobjDoorLeft;
        private ShaderTextureRenderData tobjDoorRight;
        /// <summary>
        /// Starts at -15, which EditorUpdate uses, but Update overwrites it with 12 every frame, so
        /// in play the panels sit 12 to the right of centre.
        /// </summary>
        private float bothDoorPositionXOffset = -15;
        /// <summary>
        /// Distance of each closed panel from the gate's X position.
        /// </summary>
        private readonly float doorPositionXOffset = 116;
        /// <summary>
        /// Extra distance each panel slides outward when the door is fully open.
        /// </summary>
        private readonly float doorPositionOpenXOffset = 200;
        private UseIndicator indicator;
        private LightPoint levelFinishedIndicatorLight;
        /// <summary>
        /// Used for the player overlap test instead of BoundingShape.
        /// </summary>
        OBRect2D collisionBoundingShape;

        public DoorGateFront()
        {
			PlayerSpawnPositionOffset.X = 0f;
			PlayerSpawnPositionOffset.Y = 40f;

            float scale = 2f;

            tobjDoorLeft = new ShaderTextureRenderData(texDoor);
            // A negative X scale mirrors the shared door texture for the left panel.
            tobjDoorLeft.Scale = new Vector2D(-scale, scale);
            // Panel positions are set explicitly in world space by EditorUpdate and Update.
            tobjDoorLeft.dontUseEntityBbTransformation = true;
            NormalmappedDrawList.Add(tobjDoorLeft);

            tobjDoorRight = new ShaderTextureRenderData(texDoor);
            tobjDoorRight.Scale = new Vector2D(scale, scale);
            tobjDoorRight.dontUseEntityBbTransformation = true;
            NormalmappedDrawList.Add(tobjDoorRight);

            IShaderTexture texture =  GraphicsManager.GetShaderTexture("door_gate_front");
            ShaderTextureObj = new ShaderTextureRenderData(texture);
            ShaderTextureObj.Scale = new Vector2D(scale, scale);
            NormalmappedDrawList.Add(ShaderTextureObj);

            BoundingShape = new OBRect2D(XPosition, YPosition, texture.Size.X, texture.Size.Y, texture.Texture.Center.X, texture.Texture.Center.Y, ZPosition, 0);

            // Collision bounding shape is a little bit smaller than graphical bounding shape..
            float totalScale = .8f;
            // Size and centre are both scaled by 0.8: a 256-wide texture gives a 204.8-wide
            // collision box.
            collisionBoundingShape = new OBRect2D(XPosition, YPosition, texture.Size.X * totalScale, texture.Size.Y * totalScale, texture.Texture.Center.X * totalScale, texture.Texture.Center.Y * totalScale, ZPosition, 0);

            Scale = new Vector2D(2f, 2f);
            XScale = Scale.X;
            YScale = Scale.Y;
        }
	
		#region IInitializable Members

		public void Init(TE.GameControllerBase gameControllerThatInitializes)
		{
			// Without the key no light is created and levelFinishedIndicatorLight stays null.
			if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(TargetLevelWordKey))
			{
				// Placed at offset (0, -350, -50) from the door, with radius-like argument 250 and
				// intensity-like argument 8 passed as given.
				levelFinishedIndicatorLight = new LightPoint(Position + new Vector3D(0f, -350f, -50f), 250f, ColorF.Wheat, 8f);
				levelFinishedIndicatorLight.WavingAmplitude = 0.4f;
				levelFinishedIndicatorLight.WavingSpeed = 2.4f;
			}
		}
				
		#endregion
		
		public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            ShaderTextureObj.Position = Position;
            ShaderTextureObj.Angle = ZAngle;
            // Panels sit 15 above the gate in Z; with the -15 offset the left panel is at X-131
            // and the right at X+101.
            tobjDoorLeft.Position = new Vector3D(XPosition - doorPositionXOffset + bothDoorPositionXOffset, YPosition, ZPosition + 15);
            tobjDoorRight.Position = new Vector3D(XPosition + doorPositionXOffset + bothDoorPositionXOffset, YPosition, ZPosition + 15);

            // Keeps the collision box on the door while it is placed, with Z forced to 0.
            collisionBoundingShape.XPos = XPosition;
            collisionBoundingShape.YPos = YPosition;
            collisionBoundingShape.ZPos = 0;

            // draw square
            DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(4, ShapeDrawMode.Quad);

            DrawBuffer.AddVertice(new Vector3D(-256, -256, 17) + Position, ColorF.Black);
            DrawBuffer.AddVertice(new Vector3D(256, -256, 17) + Position, ColorF.Black);
            DrawBuffer.AddVertice(new Vector3D(256, 256, 17) + Position, ColorF.Black);
            DrawBuffer.AddVertice(new Vector3D(-256, 256, 17) + Position, ColorF.Black);
            ForwardDrawBufferList.Clear();
            ForwardDrawBufferList.Add(DrawBuffer);

            base.EditorUpdate(deltaTime, realDeltaTime);
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
            {
                if (gameController.playerCharacter.CollidesWith(collisionBoundingShape))
                {
                    // The guard means standing in the box does not restart Open or replay its
                    // sound every frame.
                    if (!opening && doorState > 0)
                    {
                        Open();
                    }

                    // Created on the first overlap; later overlaps fade the existing indicator
                    // back in.
                    if (indicator == null)
                    {
                        indicator = new UseIndicator(gameController, "presstoopen");
                    }
                    else
                    {
                        indicator.FadeIn();
                    }

                    bool inputJustPressed = keyboard.IsJustPressed(Program.Assets.KeyInteract);
					
                    if (inputJustPressed)
                    {
                        if (DoorTargetLevelName != null && DoorTargetLevelName != "")
                        {
                            throw new Exception("SHOULD NOT BE USE ANYMORE");
                        }
                    }
                }
                else
                {
                    if (!closing && doorState < 1)
                    {
                        Close();
                    }

                    // Fades out each frame outside the box; once its alpha reaches 0 it is removed
                    // and cleared, so the next overlap creates a new one.
                    if (indicator != null)
                    {
                        indicator.FadeOutAndRemove();
                        if (indicator.Alpha <= 0f)
                        {
                            indicator.Remove();
                            indicator = null;
                        }
                    }
                }
            }

            if (opening)
            {
                if (doorState > 0)
                {
                    // While opening, the collision box grows to 1.3 and stays that size until
                    // Close resets it to 1. The player must leave a larger area than the one that
                    // opened the door before it closes.
                    collisionBoundingShape.XScale = 1.3f;
                    collisionBoundingShape.YScale = 1.3f;
                    // A step below 0 is clamped on the next frame, when the else branch sets 0 and
                    // ends the animation.
                    doorState -= doorSpeed * deltaTime;
                }
                else
                {
                    doorState = 0;
                    opening = false;
                }
            }
            else if (closing)
            {
                if (doorState < 1)
                {
                    collisionBoundingShape.XScale = 1f;
                    collisionBoundingShape.YScale = 1f;
                    doorState += doorSpeed * 0.8f * deltaTime;
                }
                else
                {
                    doorState = 1;
                    closing = false;
                }
            }

            bothDoorPositionXOffset = 12f;
            // For example doorState 0.5 gives invDoorState 0.5: left X = X - 116 + 12 - 100 = X -
            // 204, right X = X + 116 + 12 + 100 = X + 228.
            float invDoorState = 1f - doorState;

            tobjDoorLeft.Position.X = XPosition - doorPositionXOffset + bothDoorPositionXOffset - doorPositionOpenXOffset * invDoorState;
            tobjDoorRight.Position.X = XPosition + doorPositionXOffset + bothDoorPositionXOffset + doorPositionOpenXOffset * invDoorState;

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Open()
        {
            opening = true;
            closing = false;
            SoundManager.PlaySound(Program.Assets.sndDoorOpen, Position);
        }

        public override void Close()
        {
            closing = true;
            opening = false;
            SoundManager.PlaySound(Program.Assets.sndDoorClose, Position);
        }

        /// <summary>
        /// Jumps straight to open without setting opening, so no animation runs; the sound, if
        /// asked for, plays after 0.2 s through the scene's delay manager.
        /// </summary>
        public override void SetOpenedNow(bool playOpeningSound)
        {
            doorState = 0f;
            if (playOpeningSound)
            {
                SceneManager.CurrentScene.DelayManager.Create(0.2f, false, false, delegate {
                    SoundManager.PlaySound(Program.Assets.sndDoorOpen, this.Position);
                });
            }
        }

        /// <summary>
        /// Snaps to closed without sound, leaving the opening and closing flags unchanged.
        /// </summary>
        public override void SetClosedNow()
        {
            doorState = 1f;
        }
    }
}
