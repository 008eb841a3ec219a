/*
 * A swapper gun that is held by a character or lies in the world, fires swapper bullets and
 * previews where a clone may be spawned. Each frame, Update takes the muzzle position and aim
 * angle either from the physics body or from a blend with the IK pose, recharges the shot, and,
 * for a player-owned device, drives the game controller's HUD indicator fields and the aiming
 * light. While the spawn trigger is held, OnSpawnTriggerPress sets isSpawnTriggerDown and
 * isSpawnPosOk, and the next Update reads and clears them, so these flags must be set again every
 * frame. A device nobody owns can be collected by touch, which removes it and creates a fresh held
 * device.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class SwapperDevice : PhysicalizedTextured, IScriptItem, ITrigger, IProgressChangeListener
	{
		/// <summary>
		/// Progress key for the swapping power-up; OnProgressChanged matches incoming keys against
		/// it.
		/// </summary>
		private static readonly string itemName = Profile.progressKeyHeaderItem + ItemHelper.GetItemName(typeof(SwappingPowerupCollectible));

		private readonly GameControllerSingleplayer gameController;
		public bool IsLightOn = true;
		private float chargeLevel;
		private readonly float chargeTime = 0.5f;
		private bool isCollectable;
		private readonly ICharacterControllable Owner;
		private Vector2D muzzleTipOffset = new Vector2D(64f, 0f);
		private Vector2D muzzlePos;
		private bool isForceTriggerDown;
		public bool isOwnedByPlayer;

		private bool hasSwappingPowerup;

		private float timeSinceLastClone;
		private float charIndicatorVisiblity;
		private float charIndicatorLineVisiblity;
		private bool isSpawnTriggerDown;
		private bool isSpawnPosOk;
		private bool isSpawnPosOkPrev;
		private Vector2D cloneSampleOffset;
		/// <summary>
		/// Largest shift allowed when nudging the clone line clear of geometry, and also the length
		/// of the ray used to measure that shift.
		/// </summary>
		private readonly float maxCorrectionOffsetY = 80f;

		/// <summary>
		/// Runs from 0 to 1 and blends the HUD line ends from their raw positions to their offset
		/// positions; it eases toward 1 while the spawn position is valid.
		/// </summary>
		private float visualizedCloneSampleOffsetInterpolation;

		private Vector2D upperLineEnd;
		private Vector2D lowerLineEnd;
		private Vector2D offsettedUpperLineEnd;
		private Vector2D offsettedLowerLineEnd;

		private readonly LightSpot aimingLight;

		/// <summary>
		/// The IK position.
		/// </summary>
		public Vector2D IKPosition;

		/// <summary>
		/// The IK angle.
		/// </summary>
		public float IKAngle;

		/// <summary>
		/// Physics-IK interpolation that defines if the swapper device is controlled by physics or by IK. 0 means physics, 1 means IK.
		/// </summary>
		public float PhysicsVsIKInterpolation;

		private float aimAngle;

		private float aimAnglePrev;

		/// <summary>
		/// Keeps the last 6 aim angles; the light uses their average when the player is missing or
		/// dead.
		/// </summary>
		private readonly AverageAngleCounter avgAngleCounter = new AverageAngleCounter(6);

		private readonly List<ITriggable> triggables = new List<ITriggable>();

		public float LightAngle
		{
			get { return aimAngle - 90f; }
		}

		public bool IsOwnedByPlayer
		{
			get
			{
				return isOwnedByPlayer;
			}
			// Resetting both visibilities makes the HUD indicators start hidden whenever ownership
			// changes.
			set
			{
				isOwnedByPlayer = value;
				charIndicatorLineVisiblity = 0f;
				charIndicatorVisiblity = 0f;
			}
		}

		public SwapperDevice(GameControllerBaseImpl gameController, Vector3D position, PhysicsCollisionGroup group, bool isOwnedByPlayer, ICharacterControllable owner)
			: base(GraphicsManager.GetShaderTexture("swapperdevice"), position, 64f, 25f, 0.05f, group, true)
		{
			// The power-up state is read once here; after that only OnProgressChanged can turn it
			// on.
			hasSwappingPowerup = ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible));

			IsOwnedByPlayer = isOwnedByPlayer;
			Owner = owner;
			this.gameController = (GameControllerSingleplayer)gameController;
			// chargeLevel starts at 0.5 and chargeTime then drops to 0.02, so the first shot
			// passes the chargeLevel > chargeTime check at once; after a shot, 0.02 s of deltaTime
			// must pass.
			chargeLevel = chargeTime;
			chargeTime = 0.02f;

			aimingLight = new LightSpotWhite
			{
				IsVisible = false
			};

			PhysicsBody.AffectsTriggers = false;

			isRenderedAlways = true;
			PositionCanBeReseted = false;
		}

		public override void Update(float deltaTime, float realDeltatime)
		{
			base.Update(deltaTime, realDeltatime);

			// When game time is stopped or nearly stopped, real time is used so the charge and the
			// clone timer still advance.
			if (deltaTime < 0.0001f)
			{
				deltaTime = realDeltatime * 1f;
			}

			// With any IK weight, the sprite and muzzle follow the blended pose instead of the
			// body: at weight 0.5 with Position (0,0) and IKPosition (100,0), the sprite is drawn
			// at (50,0). This branch sets the tip offset to 50, which the physics branch then
			// keeps using.
			if (PhysicsVsIKInterpolation != 0f)
			{
				var position = Matf.LinearInterpolate(Position.ToVector2D(), IKPosition, PhysicsVsIKInterpolation).ToVector3D(ZPosition);
				var angle = Matf.LinearInterpolate(ZAngle, IKAngle, PhysicsVsIKInterpolation);
				ShaderTextureObj.Position = position;
				ShaderTextureObj.Angle = angle;
				ShaderTextureObj.Scale.X = Scale.X*scaleMult.X;
				ShaderTextureObj.Scale.Y = Scale.Y*scaleMult.Y;

				muzzleTipOffset = new Vector2D(50f, 0f);
				muzzlePos = position.ToVector2D();
				var pos = muzzleTipOffset.Rotated(-angle*Matf.Radians);
				aimAngle = Matf.FitAngleTo360Degrees(angle);
				muzzlePos = (muzzlePos + pos);
			}
			else
			{
				muzzlePos = PhysicsBody.GetWorldPoint(muzzleTipOffset);
				aimAngle = Matf.FitAngleTo360Degrees(PhysicsBody.Angle);
			}

			// Growth stops once the charge reaches 5, which keeps the value bounded.
			if (chargeLevel < 5.0)
			{
				chargeLevel += deltaTime;
			}

			if (IsOwnedByPlayer)
			{
				timeSinceLastClone += deltaTime;
				// The timer is clamped at 10; the spawn check only needs it to exceed 0.1.
				timeSinceLastClone = Math.Min(timeSinceLastClone, 10f);

				// If no OnSpawnTriggerPress came since the last Update, the line fades at 7 per
				// second and the offset resets. Otherwise the flag is cleared so the next press
				// has to set it again.
				if (!isSpawnTriggerDown)
				{
					charIndicatorLineVisiblity -= realDeltatime*7f;
					charIndicatorLineVisiblity = Math.Max(0f, charIndicatorLineVisiblity);
					
					cloneSampleOffset = new Vector2D();
					
				}
				else
				{
					isSpawnTriggerDown = false;
				}

				// interpolation
				visualizedCloneSampleOffsetInterpolation = Matf.InterpolateTowardsValue(visualizedCloneSampleOffsetInterpolation, isSpawnPosOk ? 1: 0, realDeltatime, 15f);

				// The HUD line ends move from the raw ends, which may sit on an obstacle, to the
				// shifted ends using cosine interpolation.
				gameController.hudCharacterUpperLineEnd = Matf.CosineInterpolate(upperLineEnd, offsettedUpperLineEnd, visualizedCloneSampleOffsetInterpolation);
				gameController.hudCharacterLowerLineEnd = Matf.CosineInterpolate(lowerLineEnd, offsettedLowerLineEnd, visualizedCloneSampleOffsetInterpolation);
				
				// charIndicatorVisiblity
				if (isSpawnPosOk)
				{
					// isSpawnPosOk is used up here. When it is false, the cancel sound plays if it
					// was true at the start of the last spawn press, and the indicator fades at 10
					// to 16 per second: 16 when the blend is 0, and 10 when it is 1.
					isSpawnPosOk = false;
				}
				else
				{
					if (isSpawnPosOkPrev)
					{
						SoundManager.PlaySound(Program.Assets.sndSwapperCloneCancel, Position, 0.04f, 0.04f);
					}

					charIndicatorVisiblity -= realDeltatime*(10f + (6f*(1f - visualizedCloneSampleOffsetInterpolation)));
					
					charIndicatorVisiblity = Math.Max(charIndicatorVisiblity, 0f);
				}
				

				gameController.hudCharacterAlpha = charIndicatorVisiblity;
				gameController.hudCharacterLineAlpha = charIndicatorLineVisiblity;

				gameController.hudCharacterUpperLineStart = muzzlePos;
				gameController.hudCharacterLowerLineStart = muzzlePos;

				if (gameController.playerCharacter != null)
				{
					gameController.hudCharacterFace = (int)gameController.playerCharacter.FacingDirection;
				}

				// While the player is alive, the light follows the current aim but still feeds the
				// averager; otherwise it uses the average of the body angle over 6 samples.
				if (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
				{
					var newAngle = aimAngle - 90f;

					avgAngleCounter.AddValue(newAngle);
					aimingLight.ZAngle = newAngle;
				}
				else
				{
					avgAngleCounter.AddValue(PhysicsBody.Angle - 90f);
					aimingLight.ZAngle = avgAngleCounter.Value;
				}

				// Light settings are applied again every frame while the device is owned.
				aimingLight.SpotOuterAngle = 5f;
				aimingLight.Radius = 1800f;
				aimingLight.IsVisible = IsLightOn;
				aimingLight.Position = muzzlePos.ToVector3D(0f);
				aimingLight.IlluminatesNormalMaps = false;
				aimingLight.FogIlluminationIntensity = 0.11f;
				aimingLight.isVisibleWithoutFog = true;
				aimingLight.FogIlluminationIntensity = 0.25f;
				aimingLight.AffectsGetColorCalculations = false;

				aimAnglePrev = aimAngle;
			}
			else
			{
				// A device nobody owns hides its light and, once made collectable, checks every
				// frame whether the player picks it up.
				aimingLight.IsVisible = false;
				if (isCollectable)
				{
					HandleCollectable();
				}
			}
		}

		public void OnShadowLayerColorUpdate()
		{
			return;
		}

		/// <summary>
		/// Samples a 310-unit line centred on the mouse and turned by the player body's angle. The
		/// muzzle must be clear, the line may be shifted so both ends are clear, and then every
		/// sample must be reachable by a ray from the muzzle and lie on an allowed shadow colour.
		/// Only then do the indicators fade in, and a release of the trigger spawns the clone.
		/// </summary>
		public void OnSpawnTriggerPress(float deltaTime, float realDeltatime, Vector2D mouseWorldPos, bool isTriggerJustReleased)
		{
			isSpawnPosOkPrev = isSpawnPosOk;
			var rotDegAngle = gameController.playerCharacter.MovementPhysicsBodyDegreeAngle;
			var rotAngle = Matf.ToRadians(rotDegAngle);
			var lineLength = 310f;
			var numberOfSamples = 5;
			var halfLength = lineLength*0.5f;
			// The five samples lie 310 / 4 = 77.5 apart, from -155 to +155 along the turned
			// vertical axis.
			var lengthBetweenSamples = lineLength/(numberOfSamples - 1);
			var firstPoint = mouseWorldPos + new Vector2D(0, -halfLength).Rotated(rotAngle);
			var lastPoint = mouseWorldPos + new Vector2D(0, halfLength).Rotated(rotAngle);

			var mouseAllowed = true;
			var collisionGroup = PhysicsCollisionGroup.Normal | PhysicsCollisionGroup.Swapperable;

			if (gameController.numberOfClonesAvailable > 0)
			{
				isSpawnTriggerDown = true;

				// check if it is okay to create character from the muzzle position
				if (PhysicsManager.Core.CheckForCollisions(muzzlePos, collisionGroup) != null)
				{
					charIndicatorLineVisiblity = 0f;
					return;
				}

				// correct line
				var correctionMovementVectorY = 1f;

				// try to correct top part
				var checksFirstPoint = PhysicsManager.Core.CheckForCollisions(firstPoint, collisionGroup) != null;
				var checksLastPoint = PhysicsManager.Core.CheckForCollisions(lastPoint, collisionGroup) != null;

				// When both ends are blocked, the line is not shifted at all.
				if (checksFirstPoint && checksLastPoint)
				{
					cloneSampleOffset = new Vector2D();
				}
				else
				{
					// Top end blocked: a ray from 80 units down the line toward the first point
					// finds the surface, and the offset is that distance plus 1 unit. For example,
					// a hit 30 units in gives a 31-unit shift. The offset is kept only if it is
					// under 80 and the shifted last point is clear; otherwise the previous offset
					// stays.
					if (checksFirstPoint)
					{
						// raycast check how much should we move to the bottom
						var offsetVector = (new Vector2D(0, maxCorrectionOffsetY)).Rotated(rotAngle);
						var rayCheckStartPoint = firstPoint + offsetVector;

						Vector2D hitPoint;
						Vector2D normal;

						PhysicsManager.Core.CheckForRayCollisions(rayCheckStartPoint, firstPoint, collisionGroup, null, out hitPoint, out normal);

						// hitPoint is the first hitpoint
						// measure the distance - firstpoint
						// do the he check on last point
						var moveAdjustment = (new Vector2D(0, 1*correctionMovementVectorY)).Rotated(rotAngle);
						var correctionMovementVector = (hitPoint - firstPoint) + moveAdjustment;

						var strength = correctionMovementVector.Magnitude;

						if (strength < maxCorrectionOffsetY)
						{
							var secondPointCheck = PhysicsManager.Core.CheckForCollisions(lastPoint + correctionMovementVector, collisionGroup) == null;
							if (secondPointCheck)
							{
								cloneSampleOffset = correctionMovementVector;
							}
						}
					}
					else if (checksLastPoint)
					{
						// raycast check how much should we move to the top
						var offsetVector = (new Vector2D(0, -maxCorrectionOffsetY)).Rotated(rotAngle);
						var rayCheckStartPoint = firstPoint + offsetVector;

						Vector2D hitPoint;
						Vector2D normal;

						PhysicsManager.Core.CheckForRayCollisions(rayCheckStartPoint, lastPoint, collisionGroup, null, out hitPoint, out normal);

						// hitPoint is the first hitpoint
						// measure the distance - lastpoint
						// do the check on first point
						var moveAdjustment = (new Vector2D(0, -1*correctionMovementVectorY)).Rotated(rotAngle);
						// This mirrors the top case: the line moves up by the distance from the
						// last point to the hit plus 1 unit, kept only when under 80 and the
						// shifted first point is clear.
						var correctionMovementVector = (hitPoint - lastPoint) + moveAdjustment;

						var strength = correctionMovementVector.Magnitude;

						if (strength < maxCorrectionOffsetY)
						{
							var firstPointCheck = PhysicsManager.Core.CheckForCollisions(firstPoint + correctionMovementVector, collisionGroup) == null;
							if (firstPointCheck)
							{
								cloneSampleOffset = correctionMovementVector;
							}
						}
					}
					else
					{
						// When neither end is blocked, the line needs no shift.
						cloneSampleOffset = new Vector2D();
					}
				}

				// Check
				for (var i = 0; i < numberOfSamples; i++)
				{
					var isPointOkForShadowLayer = true;

					var samplePoint = firstPoint + new Vector2D(0, i*lengthBetweenSamples).Rotated(rotAngle);

					// correct to the "optimal"
					samplePoint += cloneSampleOffset;

					Vector2D hitPoint;
					Vector2D normal;

					// A blocked ray from the muzzle to any sample forbids the spawn; at the two
					// end samples the hit point becomes the raw line end, so the HUD line stops at
					// the obstacle.
					var hitPhysicBody = PhysicsManager.Core.CheckForRayCollisions(muzzlePos, samplePoint, collisionGroup, null, out hitPoint, out normal);

					var isCollisionFree = hitPhysicBody == null;

					if (isCollisionFree)
					{
						if (i == 0)
						{
							offsettedUpperLineEnd = firstPoint + cloneSampleOffset;
							upperLineEnd = firstPoint;
						}
						else if (i == numberOfSamples - 1)
						{
							offsettedLowerLineEnd = (lastPoint + cloneSampleOffset);
							lowerLineEnd = lastPoint;
						}
					}
					else
					{
						if (i == 0)
						{
							offsettedUpperLineEnd = upperLineEnd + cloneSampleOffset;
							upperLineEnd = hitPoint;
						}
						else if (i == numberOfSamples - 1)
						{
							offsettedLowerLineEnd = lowerLineEnd + cloneSampleOffset;
							lowerLineEnd = hitPoint;
						}

						mouseAllowed = false;
						isPointOkForShadowLayer = false;
					}

					// The shadow-layer colour must also allow spawning. For a sample whose ray was
					// already blocked, the bookkeeping above has been done, so it is skipped here.
					var color = GameStateController.GetShadowLayerColorAtPoint(samplePoint);
					var goodForClone = IsColorOKForCloneSpawning(color);
					if (!goodForClone)
					{
						if (isPointOkForShadowLayer)
						{
							if (i == 0)
							{
								offsettedUpperLineEnd = upperLineEnd + cloneSampleOffset;
								upperLineEnd = firstPoint;
							}
							else if (i == numberOfSamples - 1)
							{
								offsettedLowerLineEnd = lowerLineEnd + cloneSampleOffset;
								lowerLineEnd = lastPoint;
							}

							mouseAllowed = false;
						}
					}
				}

				if (mouseAllowed)
				{
					isSpawnPosOk = true;
					if (charIndicatorLineVisiblity < 1f)
					{
						charIndicatorLineVisiblity += realDeltatime*3f;
					}
					else
					{
						charIndicatorLineVisiblity = 1f;
					}

					if (charIndicatorVisiblity < 1f)
					{
						charIndicatorVisiblity += realDeltatime*5f;
					}
					else
					{
						charIndicatorVisiblity = 1f;
					}

					// The clone spawns only on release, with indicator visibility above 0.6 and
					// more than 0.1 s since the last clone. Rising at 5 per second from 0, the
					// indicator passes 0.6 after 0.12 s. The clone inherits the player's radiation
					// damage and vacuum time.
					if (isTriggerJustReleased)
					{
						if (charIndicatorVisiblity > 0.6f && timeSinceLastClone > 0.1f)
						{
							SoundManager.PlaySound(Program.Assets.sndSwapperCloneCreate, mouseWorldPos.ToVector3D(0f), 0.04f, 0.03f);
							var characterToAdd = new CharacterControllableSpacesuitNew(mouseWorldPos.X + cloneSampleOffset.X, mouseWorldPos.Y + cloneSampleOffset.Y, gameController.playerCharacter.FacingDirection, true, false, Owner.IsFlippedAroundXAxis, false, gameController);
							characterToAdd.RadiationDamage = gameController.playerCharacter.RadiationDamage;
							characterToAdd.TimeInVacuum = gameController.playerCharacter.TimeInVacuum;
							timeSinceLastClone = 0f;
							isSpawnTriggerDown = false;

							gameController.OnCloneCreate(characterToAdd);

							if (PrivateConfig.TestDataCollectionEnabled)
							{
								var testData = new TestDataPosition(position.ToVector2D(), gameController.CurrentLevelName, TestDataPositionType.ItemSpawn);
							}
						}
					}
				}
				else
				{
					// When the spawn is blocked, the line eases to half visibility instead of
					// hiding.
					var dimmedLineVisibility = 0.5f;
					charIndicatorLineVisiblity = Matf.InterpolateTowardsValue(charIndicatorLineVisiblity, dimmedLineVisibility, realDeltatime, 15f);
				}
			}
			// The HUD position and angle are updated even when no clones are left.
			gameController.hudCharacterPos = mouseWorldPos + cloneSampleOffset;
			gameController.hudCharacterAngle = -rotDegAngle;
		}

		public void OnShootTriggerPress()
		{
			OnShootTriggerPress(-1);
		}

		public void OnShootTriggerPress(float fakeBulletTravelDistance)
		{
			// Without the swapping power-up, only a clone owner can fire.
			if (!hasSwappingPowerup && !Owner.IsClone) return;
			// Charge, the shadow colour at the muzzle, and a clear muzzle are checked in that
			// order, and any failure plays the blocked sound. The owner is told about the shot
			// whenever the colour check passes, even if the muzzle is blocked.
			if (chargeLevel > chargeTime)
			{
				if (IsColorOKForSwapperBullet(GameStateController.GetShadowLayerColorAtPoint(muzzlePos)))
				{
					if (PhysicsManager.Core.CheckForCollisions(muzzlePos, PhysicsCollisionGroup.Normal | PhysicsCollisionGroup.Swapperable) == null)
					{
						SoundManager.PlaySound(Program.Assets.sndSwapperShot, Position, 0.04f, 0.04f);

						// A small impulse pushes the body back as recoil from the shot.
						var linImpulseVec = new Vector2D(-0.03f, 0);

						linImpulseVec.Rotate(aimAngle);
						PhysicsBody.ApplyLinearImpulse(ref linImpulseVec);

						new SwapperBullet(Owner, muzzlePos.ToVector3D(ZPosition), aimAngle, 45000f, fakeBulletTravelDistance);
						chargeLevel = 0;
					}
					else
					{
						SoundManager.PlaySound(Program.Assets.sndSwapperShotBlocked, Position, 0.04f, 0.04f);
					}

					if (Owner != null)
					{
						Owner.OnShootSwapperDevice(muzzlePos, aimAngle);
					}
				}
				else
				{
					SoundManager.PlaySound(Program.Assets.sndSwapperShotBlocked, Position, 0.04f, 0.04f);
				}
			}
			else
			{
				SoundManager.PlaySound(Program.Assets.sndSwapperShotBlocked, Position, 0.04f, 0.04f);
			}
		}

		public void OnForceTriggerPress()
		{
			// The implosion centre lies 90 units beyond the muzzle tip along the body's angle.
			var position = PhysicsBody.GetWorldPoint(muzzleTipOffset) + (new Vector2D(90f, 0)).Rotated(-Matf.ToRadians(PhysicsBody.Angle));
			isForceTriggerDown = true;
			PhysicsManager.Core.CreateImplosion(position, 110f, -40f, PhysicsCollisionGroup.Ragdolls, gameController.playerCharacter.AsEntity());
		}

		public void FadeIn()
		{
			YScale = 0f;
			ShaderTextureObj.Scale.Y = 0f;
			// Y scale grows from 0 to 1 over 0.2.
			SceneManager.CurrentScene.InterpolatorManager.Create(0f, 1f, 0.2f, true, i => YScale = i.Value, i => YScale = 1f);
		}

		/// <summary>
		/// Hands control from IK to physics by placing the body at the current blended pose, so it
		/// does not jump. Update(0, 0) then recomputes the muzzle from the body.
		/// </summary>
		public void MakeDropped()
		{
			if (PhysicsBody != null)
			{
				var position = Matf.LinearInterpolate(Position.ToVector2D(), IKPosition, PhysicsVsIKInterpolation).ToVector3D(ZPosition);
				var angle = Matf.LinearInterpolate(ZAngle, IKAngle, PhysicsVsIKInterpolation);
				PhysicsBody.Position = position.ToVector2D();
				PhysicsBody.Angle = angle;

				PhysicsBody.AddOnCollisionEvent(OnCollidedWhenDropped);
				PhysicsBody.CollisionGroup = PhysicsCollisionGroup.Weapons;
				PhysicsBody.Friction = 10f;
				PhysicsVsIKInterpolation = 0f;
				Density = 0.7f;
				PhysicsBody.Enabled = true;
				isCollectable = false;
				Update(0f, 0f);
			}
		}

		public void OnSwap()
		{
			gameController.worldSpaceHud.SetZeroVisiblityForNextFewFrames();
			charIndicatorLineVisiblity = 0f;
		}

		public void FadeAndRemove()
		{
			// After a delay of 5, the Y scale shrinks to 0 over 1 and the device then removes
			// itself.
			SceneManager.CurrentScene.DelayManager.Create(5, false, true, d => SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 1f, true, i => YScale = i.Value, i => Remove()));
		}

		/// <summary>
		/// Rejects colours whose hue is above 0.78 or below 0.1 (the range around 0) that also have
		/// saturation above 0.2 and lightness above 0.15; any colour with saturation 0 passes.
		/// </summary>
		public static bool IsColorOKForSwapperBullet(ColorF color)
		{
			float h;
			float s;
			float l;

			color.ToHSL(out h, out s, out l);

			if (h > 0.78f || h < 0.1f)
			{
				if (s > 0.2f)
				{
					if (l > 0.15f)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Rejects hues between 0.46 and 0.88 with saturation above 0.387 and lightness above 0.02.
		/// </summary>
		public static bool IsColorOKForCloneSpawning(ColorF color)
		{
			float h, s, l;
			color.ToHSL(out h, out s, out l);

			if (h > 0.46f && h < 0.88f)
			{
				if (s > 0.387f)
				{
					if (l > 0.02f)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The collision handler and the aiming light are released before the base removal.
		/// </summary>
		public override void Remove()
		{
			PhysicsBody.ClearOnCollisionEvent();
			aimingLight.Remove();
			base.Remove();
		}

		/// <summary>
		/// body2 is swapped so the check always looks at the other body; the result is false only
		/// when that body is in the Weapons group.
		/// </summary>
		private bool OnCollidedWhenDropped(Vector2D collisionVector, IPhysicsBody body1, IPhysicsBody body2)
		{
			if (ReferenceEquals(body2, PhysicsBody))
				body2 = body1;
			if (body2.CollisionGroup == PhysicsCollisionGroup.Weapons)
				return false;

			return true;
		}

		private void HandleCollectable()
		{
			// The device is collected when it is not yet recorded as a progress key and the living
			// player overlaps its bounds.
			if (gameController != null && !ItemHelper.HasItemProgressKey(typeof(SwapperDevice)) && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && gameController.playerCharacter.CollidesWith(BoundingShape))
			{
				var sound = SoundManager.Get("item_acquired_swapperdevice");
				SoundManager.PlaySound(sound, new Vector3D());

				new SphereDistorterShockwave(Position);

				// Game speed eases from 1 to 0.05 over 0.8, then back to 1 over another 0.8.
				SceneManager.CurrentScene.InterpolatorManager.Create(0f, 1f, 0.8f, false, interp => gameController.GameSpeedMultiplier = Matf.LinearInterpolate(1f, 0.05f, interp.Value), interp2 => SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 0.8f, false, interp => gameController.GameSpeedMultiplier = Matf.LinearInterpolate(1f, 0.05f, interp.Value), null, InterpolatorScales.DoubleCosine), InterpolatorScales.DoubleCosine);

				PickUpByCharacter(gameController.playerCharacter);
			}
		}

		public int ItemId { get; set; }
		
		/// <summary>
		/// Removes this world entity and creates a new device at the same XY, at depth 2.24, in the
		/// HeldItems group, owned by the character. Only a pickup by the player is stored as
		/// progress. Every registered triggable then fires.
		/// </summary>
		public void PickUpByCharacter(IScriptableCharacter character)
		{
			var controllableCharacter = character as ICharacterControllable;

			PhysicsBody.CollisionGroup = PhysicsCollisionGroup.All;
			PhysicsBody.Angle = 0f;
			isCollectable = false;
			IsOwnedByPlayer = true;
			Remove();


			var isPlayer = controllableCharacter == gameController.playerCharacter;
			var swapperDevice = new SwapperDevice(gameController, new Vector3D(XPosition, YPosition, 2.24f), PhysicsCollisionGroup.HeldItems, isPlayer, controllableCharacter);

			swapperDevice.PhysicsBody.Angle = controllableCharacter.ArmLeftDownAngle;
			controllableCharacter.PickItem(swapperDevice);

			if (isPlayer)
			{
				ProfileManager.CurrentProfile.AddTempProgressKey(ItemHelper.GetItemName(typeof(SwapperDevice)));
				ItemHelper.AddItemProgressKey(typeof(SwapperDevice));
			}

			for (int i = 0, count = triggables.Count; i < count; i++)
			{
				triggables[i].OnTriggerTrue();
			}
		}

		public void FadeAndRemoveNow()
		{
			SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 1f, true, i => YScale = i.Value, i => Remove());
		}


		public void MakeCollectable()
		{
			isCollectable = true;
			IsOwnedByPlayer = false;
		}

		public string TriggerGroupName { get; set; }

		/// <summary>
		/// Inverted triggering is not supported: the getter returns an empty string and the setter
		/// discards its value.
		/// </summary>
		public string InvertedTriggerGroupName
		{
			get { return ""; }
			set { }
		}

		public void AddEntityToTrigger(ITriggable entity)
		{
			// Entities registered here are fired by PickUpByCharacter.
			triggables.Add(entity);
		}

		public void AddEntityToInvertedTrigger(ITriggable entity)
		{
			return;
		}

		public void InitTrigger()
		{
			return;
		}

		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			// Once the power-up is known, later events are ignored; otherwise a matching event
			// with KeyWasChanged false sets the flag from whether the key existed.
			if (hasSwappingPowerup)
			{
				return;
			}

			if (!changeEvent.KeyWasChanged && string.Equals(changeEvent.Key, itemName))
			{
				hasSwappingPowerup = changeEvent.Existed;
			}
		}
	}
}
