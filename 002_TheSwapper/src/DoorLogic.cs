/*
 * A sideways level door that scans the game controller's characters each frame. It opens when a
 * character overlaps its open zone. The first character to reach its change-room zone starts a
 * level change, but only when that character is neither a clone nor an NPC. Update animates
 * doorState and places two mirrored door-leaf sprites from it. Init must run before the door can
 * block anyone: it builds a static blocker body, whose collision group is switched between
 * blocking and inactive as the door opens and closes, and a back checker body whose callback
 * removes stray physics objects. EditorUpdate re-places the zones, the wall behind the door and
 * the pipe-end sprite from position, angle and face.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable("DoorLogic",
		IsNotSerialized = true,
		UserAddable = false)]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class DoorLogic : DoorImpl, IInitializable, IDontFlipXOnEditor
	{
		[FieldStaticInit("anticlonefield_collide")]
		private static ISound sndAnticlone;

		/// <summary>
		/// Shared door-leaf texture for every door; the constructor reads its sizes for the zone
		/// shapes, so it must be loaded before any DoorLogic is constructed.
		/// </summary>
		[FieldStaticInit("door_circular_side_door")]
		private static IShaderTexture texture;

		/// <summary>
		/// Change of doorState per second while opening; closing uses 0.8 of it, so at 4 a full
		/// open takes 0.25 s and a full close about 0.31 s.
		/// </summary>
		protected float doorSpeed = 4;
		/// <summary>
		/// Closed fraction of the door: 1 is fully closed, 0 fully open.
		/// </summary>
		protected float doorState = 1;
		private float doorPositionXOffset = 232f * 0.5f;
		private readonly float doorPositionOpenXOffset = 400 * 0.5f;
		/// <summary>
		/// Open and Close each set one of these flags and clear the other, so at most one is true.
		/// </summary>
		private bool opening;
		private bool closing;
		private int face = 1;
		private FacingDirection facingDir = FacingDirection.Left;

		private readonly ShaderTextureRenderData tobjDoorLeft;
		private readonly ShaderTextureRenderData tobjDoorRight;
		private readonly float bothDoorPositionXOffset;
		/// <summary>
		/// Counts updates up to 4; Open and Close do nothing until it reaches 4, so no animation or
		/// sound can start in the first four updates.
		/// </summary>
		private int timeExisting;
		/// <summary>
		/// Set when the first character reaches the change-room zone and not cleared by the code
		/// shown. After that, no further level change starts, Close plays no sound, and
		/// auto-closing no longer re-enables the blocker.
		/// </summary>
		private bool interacted;
		/// <summary>
		/// Cleared at the start of each update that has a game controller and set by
		/// CheckForCharacterCollisions; if it stays false the door starts closing.
		/// </summary>
		private bool someoneOpenedThisFrame;
		private readonly OBRect2D openBoundingShape;
		/// <summary>
		/// Zone that starts the level change and removes clones; Init also builds the back checker
		/// body from it.
		/// </summary>
		private readonly OBRect2D changeRoomBoundingShape;
		/// <summary>
		/// Physics objects overlapping this zone are spared by OnCollision.
		/// </summary>
		private readonly OBRect2D entranceBoundingShape;
		private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
		private readonly BlackWallRectangleUneditable wallBehind;
		private readonly ShaderTextureRenderData tobjPipeEnd;
		/// <summary>
		/// Both bodies stay null until Init, and also stay null when Init skips a door with |Z|
		/// over 100; without them characters can neither open nor auto-close the door.
		/// </summary>
		private IPhysicsBody doorBlockerPhysicsBody;
		private IPhysicsBody doorBackCollisionCheckerPhysicsBody;

		public DoorLogic()
			: base()
		{
			var doorPipeEndShaderTexture = GraphicsManager.GetShaderTexture("door_circular_side_tube");
			tobjPipeEnd = new ShaderTextureRenderData(doorPipeEndShaderTexture);
			NormalmappedDrawList.Add(tobjPipeEnd);

			isSideways = true;
			PlayerSpawnPositionOffset.X = 100;
			PlayerSpawnPositionOffset.Y = 95;

			wallBehind = new BlackWallRectangleUneditable();
			wallBehind.IsShadowCaster = false;

			float textureScale = 1;

			// Both leaves share one texture; the right leaf's negative Y scale mirrors it, and
			// Update sets both positions and angles each frame.
			tobjDoorLeft = new ShaderTextureRenderData(texture);
			tobjDoorRight = new ShaderTextureRenderData(texture);
			tobjDoorLeft.Scale = new Vector2D(textureScale, textureScale);
			tobjDoorLeft.dontUseEntityBbTransformation = true;
			NormalmappedDrawList.Add(tobjDoorLeft);
			tobjDoorRight.Scale = new Vector2D(textureScale, -textureScale);
			tobjDoorRight.dontUseEntityBbTransformation = true;
			NormalmappedDrawList.Add(tobjDoorRight);
			// The main bounding shape is sized from the pipe-end sprite, twice its width.
			BoundingShape = new OBRect2D(XPosition, YPosition,
										 doorPipeEndShaderTexture.Size.X * 2f,
										 doorPipeEndShaderTexture.Size.Y,
										 doorPipeEndShaderTexture.Texture.Size.X - 35 * 2,
										 doorPipeEndShaderTexture.Texture.Size.Y * 0.5f,
										 ZPosition,
										 0);

			openBoundingShape = new OBRect2D(
				XPosition,
				YPosition,
				400,
				texture.Size.Y * 2,
				200,
				texture.Size.Y,
				ZPosition,
				0
			);
			changeRoomBoundingShape = new OBRect2D(
				XPosition,
				YPosition,
				texture.Size.X * 2.5f,
				texture.Size.Y * 2,
				-texture.Texture.Size.X * 2,
				texture.Texture.Size.Y,
				ZPosition,
				0
			);
			entranceBoundingShape = new OBRect2D(
				XPosition,
				YPosition,
				texture.Size.X * 2.5f,
				texture.Size.Y * 2,
				texture.Texture.Size.X * 4,
				texture.Texture.Size.Y,
				ZPosition,
				0
			);
			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		[Category("Door")]
		[Editable("Face")]
		public FacingDirection Face
		{
			get
			{
				return facingDir;
			}
			// face becomes +1 when the value's integer is -1 and -1 otherwise. The spawn X offset
			// keeps its magnitude and takes the sign of -face, so an offset of 100 becomes -100
			// when face is 1.
			set
			{
				if (value == FacingDirection.None)
				{
					value = FacingDirection.None;
				}
				facingDir = value;
				face = ((int)value == -1) ? 1 : -1;
				this.PlayerSpawnPositionOffset.X = Math.Abs(this.PlayerSpawnPositionOffset.X) * -face;
				this.spawnFace = value;
			}
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			// XScale = face mirrors each zone onto the door's facing side.
			openBoundingShape.XPos = XPosition;
			openBoundingShape.YPos = YPosition;
			openBoundingShape.ZPos = 0;
			openBoundingShape.Angle = ZAngle;
			openBoundingShape.XScale = face;
			changeRoomBoundingShape.XPos = XPosition;
			changeRoomBoundingShape.YPos = YPosition;
			changeRoomBoundingShape.ZPos = 0;
			changeRoomBoundingShape.Angle = ZAngle;
			changeRoomBoundingShape.XScale = face;
			// Widths are fixed here regardless of the constructor: 200 for the change-room zone,
			// 180 for the entrance zone.
			changeRoomBoundingShape.Width = 100 * 2;
			entranceBoundingShape.XPos = XPosition;
			entranceBoundingShape.YPos = YPosition;
			entranceBoundingShape.ZPos = 0;
			entranceBoundingShape.Angle = ZAngle;
			entranceBoundingShape.XScale = face;
			entranceBoundingShape.Width = 100 * 2 * 0.9f;

			BoundingShape.XScale = face;

			// The wall sits 260 units out along the facing side, rotated with the door; with face
			// -1 and ZAngle 0 it lands at X - 260.
			var wallPosition = new Vector2D(face * 260, 0).Rotated(-Matf.ToRadians(ZAngle)).ToVector3D(0);
			wallBehind.ZAngle = ZAngle;
			wallBehind.Position = Position + wallPosition;
			wallBehind.XScale = 1;
			wallBehind.YScale = 4;
			wallBehind.Init(null);

			// The pipe end sits at 0.32 of the wall offset (83.2 units) and 25 units lower in Z.
			tobjPipeEnd.Position = Position + (wallPosition * 0.32f);
			tobjPipeEnd.Position.Z -= 25;
			tobjPipeEnd.Angle = ZAngle;
			tobjPipeEnd.Scale.X = face;
			tobjPipeEnd.Scale.Y = 1.2f;
			
			base.EditorUpdate(deltaTime, realDeltaTime);
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (timeExisting < 4)
			{
				timeExisting++;
			}
			if (gameController != null)
			{
				someoneOpenedThisFrame = false;

				var entities = gameController.CharacterEntities;
				int n = entities.Count;
				// Iterating from the end keeps indices valid if an entity is dropped from the list
				// during the loop.
				for (int i = n - 1; i > -1; i--)
				{
					var entity = entities[i];

					if (entity == null || !entity.IsAlive || entity.IsDisappearing)
					{
						continue;
					}

					// Clones are handled here. The non-NPC player is checked after the loop, and
					// any other non-NPC, non-clone entity is skipped.
					if (entity.IsNpc == false)
					{
						if (entity.IsClone)
						{
							if (entity.CollidesWith(changeRoomBoundingShape))
							{
								entity.FadeOutAndRemove();
							}
							else if (doorState == 1)
							{
								// The offset to the clone is rotated into the door's frame and
								// flipped by -face. A clone is removed when X is under 57 with |Y|
								// under 100, including any X further behind: with face 1 and angle
								// 0, a clone 10 units right gives X = -10 and is removed.
								var delta = (entity.Position - position).ToVector2D();
								delta.Rotate(Matf.ToRadians(this.ZAngle));
								delta.X *= -face;
								if (delta.X < 57 &&
									Math.Abs(delta.Y) < 100)
								{
									entity.FadeOutAndRemove();
								}
							}
						}
					}
					else if (!object.ReferenceEquals(entity, gameController.playerCharacter))
					{
						// NPCs other than the player can open the door but cannot change the
						// level.
						CheckForCharacterCollisions(entity);
					}
				}

				if (gameController.CanUseDoors &&
					gameController.playerCharacter != null &&
					gameController.playerCharacter.IsAlive)
				{
					CheckForCharacterCollisions(gameController.playerCharacter);
				}
				// With nobody in the open zone, a door that is not fully closed and not already
				// closing starts closing; the blocker returns only if no level change has begun.
				if (someoneOpenedThisFrame == false)
				{
					if (doorBackCollisionCheckerPhysicsBody != null &&
						closing == false &&
						doorState < 1)
					{
						if (interacted == false)
						{
							doorBlockerPhysicsBody.CollisionGroup = PhysicsCollisionGroup.BlocksCharacters;
						}
						Close();
					}

				}
			}

			if (opening)
			{
				if (doorState > 0)
				{
					openBoundingShape.XScale = 1.30f;
					openBoundingShape.YScale = 1.30f;
					// doorState can step below 0 here and is clamped to 0 on the next update.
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
					openBoundingShape.XScale = 1f;
					openBoundingShape.YScale = 1f;
					doorState += doorSpeed * 0.8f * deltaTime;
				}
				else
				{
					doorState = 1;
					closing = false;
				}
			}

			// The leaves are offset along the door's local Y by 0.95 of the texture height, one on
			// each side. Their X scale shrinks from -2·face when closed to zero when open, and Y
			// scale runs from 1 down to 0.8; at doorState 0.5, Y is 0.9 and X is -1·face.
			float doorStateSmall = doorState;
			doorPositionXOffset = texture.Size.Y * 0.95f;
			var positionOffset = new Vector3D(
				0,
				doorPositionXOffset
					+ bothDoorPositionXOffset
					+ doorPositionOpenXOffset * 0 * doorStateSmall,
				0);
			positionOffset.RotateZ(-ZAngle);

			float animScale = doorStateSmall * 0.2f + 0.8f;
			tobjDoorLeft.Scale.Y = animScale;
			tobjDoorLeft.Scale.X = -2 * doorStateSmall * face;

			tobjDoorLeft.Position = Position - positionOffset;
			tobjDoorLeft.Angle = ZAngle;

			tobjDoorRight.Scale.Y = -animScale;
			tobjDoorRight.Scale.X = -2 * doorStateSmall * face;

			tobjDoorRight.Position = Position + positionOffset;
			tobjDoorRight.Angle = ZAngle;

			base.Update(deltaTime, realDeltaTime);
		}

		public override void Remove()
		{
			// Frees the bodies made in Init and the wall behind the door.
			if (doorBackCollisionCheckerPhysicsBody != null)
			{
				doorBackCollisionCheckerPhysicsBody.Remove();
			}
			if (doorBlockerPhysicsBody != null)
			{
				doorBlockerPhysicsBody.Remove();
			}
			wallBehind.Remove();
			base.Remove();
		}

		/// <summary>
		/// Each effective call plays the open sound; CheckForCharacterCollisions avoids repeats by
		/// calling only when not already opening.
		/// </summary>
		public override void Open()
		{
			if (timeExisting == 4)
			{
				opening = true;
				closing = false;
				SoundManager.PlaySound(Program.Assets.sndDoorOpen, Position);
			}
		}

		public override void Close()
		{
			if (timeExisting == 4)
			{
				closing = true;
				opening = false;
				if (!interacted)
				{
					SoundManager.PlaySound(Program.Assets.sndDoorClose, Position);
				}
			}
		}

		/// <summary>
		/// Jumps straight to open without animation; the blocker body must already exist, and the
		/// sound is delayed 0.2 s through the scene's DelayManager.
		/// </summary>
		public override void SetOpenedNow(bool playOpeningSound)
		{
			doorState = 0;
			doorBlockerPhysicsBody.CollisionGroup = PhysicsManager.PHYSICSTYPE_INACTIVE;
			if (playOpeningSound)
			{
				SceneManager.CurrentScene.DelayManager.Create(0.2f, false, false,
					d => SoundManager.PlaySound(Program.Assets.sndDoorOpen, this.Position));
			}
		}

		public override void SetClosedNow()
		{
			doorState = 1;
			if (doorBlockerPhysicsBody != null)
			{
				doorBlockerPhysicsBody.CollisionGroup = PhysicsCollisionGroup.BlocksCharacters;
			}
		}

		/// <summary>
		/// Called for contacts with the back checker, which may come as either argument, so body2
		/// is swapped to the other body. Any Physicalized object except ragdoll parts is removed
		/// unless its bounds overlap the entrance zone.
		/// </summary>
		private bool OnCollision(Vector2D pos, IPhysicsBody body1, IPhysicsBody body2)
		{
			if (object.ReferenceEquals(body2, doorBackCollisionCheckerPhysicsBody))
			{
				body2 = body1;
			}
			var physicalized = body2.ParentEntity as Physicalized;
			if (physicalized != null &&
				!(physicalized is SkeletonRagdollPart) &&
				!physicalized.BoundingShape.CollidesWith(this.entranceBoundingShape))
			{
				physicalized.Remove();
			}
			return false;
		}

		private void CheckForCharacterCollisions(ICharacterControllable character)
		{
			// Needs Init's blocker. Overlapping the open zone marks this frame as occupied and
			// opens a door that is not fully open, disabling the blocker at once.
			if (doorBlockerPhysicsBody != null &&
				character.CollidesWithPrecise(openBoundingShape))
			{
				someoneOpenedThisFrame = true;
				if (!opening && doorState > 0)
				{
					Open();
					doorBlockerPhysicsBody.CollisionGroup = PhysicsManager.PHYSICSTYPE_INACTIVE;
				}

				if (!interacted && character.CollidesWithPrecise(changeRoomBoundingShape))
				{
					interacted = true;
					// With no explicit target name, the target is looked up from the current level
					// and DoorId; if the lookup fails, only interacted is set.
					if (string.IsNullOrEmpty(DoorTargetLevelName))
					{
						string targetLevelName;
						int targetDoorId;

						if (WorldManager.GetDoorTarget(gameController.CurrentLevelName, DoorId, out targetLevelName, out targetDoorId))
						{
							character.Head.DimLight();

							if (!character.IsClone && !character.IsNpc)
							{
								// The spawn info carries the character's gravity flip into the
								// next level, followed by a 0.3 s fade-out.
								gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(targetLevelName, targetDoorId) 
								{ 
									IsCharacterGravityFlipped = character.IsFlippedAroundXAxis
								});
								gameController.FadeOut(0.3f);
								if (PrivateConfig.TestDataCollectionEnabled)
								{
									new TestDataPosition(position.ToVector2D(), gameController.CurrentLevelName, TestDataPositionType.LevelChange);
								}
							}
						}
					}
					else
					{
						character.Head.DimLight();
						if (!character.IsClone && !character.IsNpc)
						{
							gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(DoorTargetLevelName, DoorTargetId) 
							{ 
								IsCharacterGravityFlipped = character.IsFlippedAroundXAxis 
							});
							gameController.FadeOut(0.3f);
						}
					}
				}
			}
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// A door at Z 0 is moved to -10; doors with |Z| over 100 return before any physics is
			// built.
			if (ZPosition == 0)
			{
				ZPosition = -10;
				ZPosition = -10;
			}

			if (Math.Abs(ZPosition) > 100)
			{
				return;
			}

			// Rotates the spawn offset into the door's angle; this applies once per Init call.
			this.PlayerSpawnPositionOffset.Rotate(-Matf.ToRadians(ZAngle));

			wallBehind.IsShadowCaster = true;

			// Blocker octagon: 3 texture widths by 2 heights with corners cut by 40% of width and
			// 33.3% of height. A 100 by 200 texture gives hw 150 and hh 200, with the first points
			// at (-150, 66.8) and (-30, 200).
			float doorWidth = texture.Size.X * 3;
			float doorHeight = texture.Size.Y * 2;

			float doorWidthHalf = doorWidth * 0.4f;
			float doorHeightHalf = doorHeight * 0.333f;

			float hw = doorWidth * 0.5f;
			float hh = doorHeight * 0.5f;

			// Get polyshape
			Vector2D[] shapePoly = new Vector2D[8];

			shapePoly[0] = new Vector2D(-hw, hh - doorHeightHalf);
			shapePoly[1] = new Vector2D(-hw + doorWidthHalf, hh);

			shapePoly[2] = new Vector2D(hw - doorWidthHalf, hh);
			shapePoly[3] = new Vector2D(hw, hh - doorHeightHalf);

			shapePoly[4] = new Vector2D(hw, -hh + doorHeightHalf);
			shapePoly[5] = new Vector2D(hw - doorWidthHalf, -hh);

			shapePoly[6] = new Vector2D(-hw + doorWidthHalf, -hh);
			shapePoly[7] = new Vector2D(-hw, -hh + doorHeightHalf);

			// Initialize the physics body
			doorBlockerPhysicsBody = PhysicsManager.Core.CreateBody2DFromConcave(shapePoly, 0,
				PhysicsCollisionGroup.BlocksCharacters);
			doorBlockerPhysicsBody.IsStatic = true;
			doorBlockerPhysicsBody.BodyType = PhysicsBodyType.Concave;
			doorBlockerPhysicsBody.Position = this.Position.ToVector2D();
			doorBlockerPhysicsBody.Angle = ZAngle;

			// Initialize the door back collision checker
			doorBackCollisionCheckerPhysicsBody = PhysicsManager.Core.CreateBody2DRectangle(changeRoomBoundingShape, 0,
				PhysicsCollisionGroup.BlocksNpcs);
			doorBackCollisionCheckerPhysicsBody.IsStatic = true;
			doorBackCollisionCheckerPhysicsBody.BodyType = PhysicsBodyType.Concave;
			doorBackCollisionCheckerPhysicsBody.Position = position.ToVector2D();
			doorBackCollisionCheckerPhysicsBody.Angle = ZAngle;
			doorBackCollisionCheckerPhysicsBody.AddOnCollisionEvent(OnCollision);
		}

		public void OnFlipXScale()
		{
			// Toggles between Left and Right; any other value becomes Left.
			Face = Face == FacingDirection.Left ? FacingDirection.Right : FacingDirection.Left;
		}

		[Browsable(false)]
		public bool IsXPosFlipped
		{
			get
			{
				return true;
			}
		}
	}
}
