/*
 * Circular front door drawn as a static design texture plus two sliding panels, the right one
 * mirrored. doorState runs from 1 (closed) to 0 (open): Update opens the door while the living
 * player touches a trigger rectangle and closes it otherwise, moves doorState toward its target
 * each frame, and slides the panels outward by up to 200 units. Open and Close only set direction
 * flags and play sounds, while SetOpenedNow and SetClosedNow jump the state with no animation.
 * EditorUpdate shows the panels closed in front of a black backing quad.
 */
using System;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class DoorCircularFront : DoorImpl
    {
        public DoorCircularFront()
        {
            // The player spawn point is offset by 40 on Y from the door.
            PlayerSpawnPositionOffset.X = 0;
            PlayerSpawnPositionOffset.Y = 40;

            float scale = 1;

            tobjDoorLeft = new ShaderTextureRenderData(texDoor);
            tobjDoorLeft.Scale = new Vector2D(scale, scale);
            tobjDoorLeft.dontUseEntityBbTransformation = true;
            NormalmappedDrawList.Add(tobjDoorLeft);

            tobjDoorRight = new ShaderTextureRenderData(texDoor);
            // A negative X scale mirrors the shared door texture for the right panel.
            tobjDoorRight.Scale = new Vector2D(-scale, scale);
            tobjDoorRight.dontUseEntityBbTransformation = true;
            NormalmappedDrawList.Add(tobjDoorRight);

            //Texture
            IShaderTexture texDesign = GraphicsManager.GetShaderTexture("door_circular_front");
            ShaderTextureObj = new ShaderTextureRenderData(texDesign);
            ShaderTextureObj.Scale = new Vector2D(2, 2);
            NormalmappedDrawList.Add(ShaderTextureObj);

            // The full shape matches the design texture; the trigger rectangle uses 80% of its
            // size and center, so the player must be well inside the frame to open it.
            BoundingShape = new OBRect2D(XPosition, YPosition, texDesign.Size.X, texDesign.Size.Y, texDesign.Texture.Center.X, texDesign.Texture.Center.Y, ZPosition, 0.0f);
            float bb_scale = 0.8f;
            doorBoundingShape = new OBRect2D(XPosition, YPosition, texDesign.Size.X * bb_scale, texDesign.Size.Y * bb_scale, texDesign.Texture.Center.X * bb_scale, texDesign.Texture.Center.Y * bb_scale, ZPosition, 0.0f);
            Scale = new Vector2D(2, 2);
            base.XScale = Scale.X;
            base.YScale = Scale.Y;

        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            //Update Texture
            ShaderTextureObj.Position = Position;
            ShaderTextureObj.Angle = ZAngle;

            // With the offsets below, the closed panels sit at XPosition - 131 and XPosition +
            // 101, at ZPosition + 15.
            tobjDoorLeft.Position = new Vector3D((XPosition - doorPositionXOffset) + bothDoorPositionXOffset, YPosition, ZPosition + 15);
            tobjDoorRight.Position = new Vector3D((XPosition + doorPositionXOffset) + bothDoorPositionXOffset, YPosition, ZPosition + 15);

            // Update bounding boxes
            doorBoundingShape.XPos = XPosition;
            doorBoundingShape.YPos = YPosition;
            doorBoundingShape.ZPos = 0;

            // A new 512 by 512 black quad at Z 17 around the door is built every editor frame;
            // clearing the list first keeps only the latest buffer.
            DrawBuffer = TE.GraphicsManager.Core.CreateDrawBuffer(4, ShapeDrawMode.Quads);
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
            // Without a controller or a living player, all interaction is skipped, but the
            // animation below still runs.
            if (gameController != null)
            if (gameController.playerCharacter != null)
            if (gameController.playerCharacter.IsAlive)
            {
                if (gameController.playerCharacter.CollidesWith(doorBoundingShape))
                {
                    // The flags stop Open from running again on every frame while the player stays
                    // inside, which would replay the sound each time.
                    if (!opening && doorState > 0)
                        Open();

                    // The prompt is created on first contact and afterwards reused by fading it
                    // back in.
                    if (indicator == null)
                        indicator = new UseIndicator(gameController, "presstoopen");
                    else
                        indicator.FadeIn();

                    if (keyboard.IsJustPressed(Program.Assets.KeyInteract))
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
                        Close();

                    // The indicator fades a step each frame; only once its alpha reaches zero is
                    // it removed and cleared, so the next contact creates a fresh one.
                    if (indicator != null)
                    {
                        indicator.FadeOutAndRemove();

                        if (indicator.Alpha <= 0)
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
                    // The trigger is scaled to 1.3 while opening and keeps that scale until
                    // closing starts.
                    doorBoundingShape.XScale = 1.3f;
                    doorBoundingShape.YScale = 1.3f;
                    // At doorSpeed 2 a full open takes 0.5 seconds; the last step can overshoot,
                    // e.g. 0.02 - 2 * 0.016 = -0.012, which the else branch clamps to 0 on the
                    // next frame.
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
                    doorBoundingShape.XScale = 1f;
                    doorBoundingShape.YScale = 1f;
                    // Closing runs at 80% speed, 1.6 per second, so a full close takes 0.625
                    // seconds.
                    doorState += doorSpeed * 0.8f * deltaTime;
                }
                else
                {
                    doorState = 1;
                    closing = false;
                }
            }

            // invState is 0 when closed and 1 when open and scales how far each panel slides
            // outward.
            float invState = 1 - doorState;

            // Fully open: left at XPosition - 116 - 15 - 200 = XPosition - 331, right at XPosition
            // + 116 - 15 + 200 = XPosition + 301.
            tobjDoorLeft.Position.X = (XPosition - doorPositionXOffset) + bothDoorPositionXOffset - (doorPositionOpenXOffset * invState);
            tobjDoorRight.Position.X = (XPosition + doorPositionXOffset) + bothDoorPositionXOffset + (doorPositionOpenXOffset * invState);

            base.Update(deltaTime, realDeltaTime);
        }

        /// <summary>
        /// Only sets the direction; Update does the movement, and clearing closing lets the opening
        /// branch win in its if/else-if.
        /// </summary>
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
        /// Jumps straight to open without touching the direction flags; the optional sound is
        /// delayed 0.2 seconds through the current scene's delay manager.
        /// </summary>
        public override void SetOpenedNow(bool playOpeningSound)
        {
            doorState = 0;
            if (playOpeningSound)
                SceneManager.CurrentScene.DelayManager.Create(0.2f, false, false, (delay) =>
                {
                    SoundManager.PlaySound(Program.Assets.sndDoorOpen, Position);
                });
        }

        public override void SetClosedNow()
        {
            doorState = 1;
        }

        /// <summary>
        /// -15 shifts both panels, 116 is each panel's distance from center when closed, and 200 is
        /// the extra outward slide when fully open.
        /// </summary>
        readonly float bothDoorPositionXOffset = -15;
        readonly float doorPositionXOffset = 116;
        readonly float doorPositionOpenXOffset = 200;

        readonly float doorSpeed = 2;
        /// <summary>
        /// 1 means closed and 0 means open; the door starts closed.
        /// </summary>
        float doorState = 1;

        readonly IShaderTexture texDoor = GraphicsManager.GetShaderTexture("door_circular_front_door");
        readonly ShaderTextureRenderData tobjDoorLeft;
        readonly ShaderTextureRenderData tobjDoorRight;

        bool opening = false;
        bool closing = false;

        UseIndicator indicator;

        readonly OBRect2D doorBoundingShape;

        /// <summary>
        /// Keyboard state of input 0, fetched at construction and polled for the interact key.
        /// </summary>
        readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
    }
}
