/*
 * A block slid along one axis by a motorised prismatic joint fixed to a static helper body, moved
 * by triggers, fade calls or a progress key. Init must run first: it builds the helper and joint,
 * limits travel between 0 and OpenOffset, and creates a stopped move sound. If the listened
 * progress key is already held, Init also pins the block at its end position. Update turns
 * fadeState into motor speed and eases the sound volume with the body's speed. Once a fade call or
 * the progress-key path sets hasStartedFading, trigger signals no longer change fadeState.
 */
using System;
using System.ComponentModel;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable("MovingPhysicsRectangle",
		Group = "Physicalized",
		EditorImageName = "door_editoricon")]
	[EditorIcon("door_editoricon")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class MovingPhysicsRectangle : Physicalized, IInitializable, ITriggable, ILethal, IDontFlipXOnEditor, IFadeable, IProgressChangeListener
	{
		private static readonly IShaderTexture tex1 = GraphicsManager.GetShaderTexture("moving_block");
		private static readonly IShaderTexture tex2 = GraphicsManager.GetShaderTexture("moving_block2");
		private static readonly ITexture texBlack3x3 = GraphicsManager.GetTexture("black3x3");

		private MovingPhysicsRectangleTexture texture;
		private float fadeIntensity;
		/// <summary>
		/// Null until Init; Update drives the motor and sound only when it and the game controller
		/// exist.
		/// </summary>
		private IPrismaticJoint joint;
		private IPhysicsBody helperBody;
		private readonly bool isOpenedOnLevelStart;
		private bool hasStartedFading;
		/// <summary>
		/// When set, Update overwrites the position with hackedPos after physics each frame;
		/// FadeOut and FadeIn clear it.
		/// </summary>
		private bool useHackedPos;
		private Vector3D hackedPos;
		private GameControllerBaseImpl gameController;
		private ISoundPlayer sndPlayerMove;
		/// <summary>
		/// In drives the motor at +MovementSpeed·Face, Out at the opposite sign; None leaves the
		/// motor speed as it was.
		/// </summary>
		private FadeState fadeState = FadeState.None;

		public enum MovingPhysicsRectangleTexture
		{
			BigBlock,
			WideBlock
		}

		public enum MovingPhysicsRectangleTextureAngleAddition
		{
			Degrees__0 = 0,
			Degrees_90 = 90,
			Degrees_180 = 180,
			Degrees_270 = 270
		}

		/// <summary>
		/// Sprite scale multiplier in thousandths used by EditorUpdate: 1000 is 1.0, 500 halves it.
		/// </summary>
		[Editable("TextureXScalePromille", DefaultValue = 1000)]
		public float TextureXScalePromille
		{
			get;
			set;
		}

		[Editable("TextureYScalePromille", DefaultValue = 1000)]
		public float TextureYScalePromille
		{
			get;
			set;
		}

		[Category("Movement")]
		[Editable("IsOpenedOnLevelStart", DefaultValue = false)]
		public bool IsOpenedOnLevelStart
		{
			get;
			set;
		}

		[Category("Movement")]
		[Editable("CollidesWithWalls", DefaultValue = true)]
		public bool CollidesWithWalls
		{
			get;
			set;
		}

		/// <summary>
		/// Joint travel; a negative value swaps the limit order to OpenOffset..0.
		/// </summary>
		[Category("Movement")]
		[Editable("OpenOffset", DefaultValue = 512)]
		public float OpenOffset
		{
			get;
			set;
		}

		/// <summary>
		/// Motor speed; FadeOut and FadeIn overwrite it with 1 / fadeTime.
		/// </summary>
		[Editable("MovementSpeed", DefaultValue = 100)]
		[Category("Movement")]
		public float MovementSpeed
		{
			get;
			set;
		}

		[Editable("MaxMovementForce", DefaultValue = 1000)]
		[Category("Movement")]
		public float MaxMovementForce
		{
			get;
			set;
		}

		[Category("Movement")]
		[Editable("FinalFadeState", DefaultValue = FadeState.Out)]
		public FadeState FinalFadeState
		{
			get;
			set;
		}

		/// <summary>
		/// When set, the motor stops and fadeState returns to None within 4 units of either end.
		/// </summary>
		[Category("Movement")]
		[Editable("PreciseMovement", DefaultValue = false)]
		public bool PreciseMovement
		{
			get;
			set;
		}

		[Editable("Texture", Group = "Texture")]
		public MovingPhysicsRectangleTexture Texture
		{
			get
			{
				return texture;
			}
			set
			{
				texture = value;
				switch (value)
				{
					case MovingPhysicsRectangleTexture.BigBlock:
						ShaderTextureObj.ShaderTexture = tex1;
						break;
					case MovingPhysicsRectangleTexture.WideBlock:
						ShaderTextureObj.ShaderTexture = tex2;
						break;
				}
			}
		}

		/// <summary>
		/// Added to the sprite angle; 90 and 270 also swap the scale axes in EditorUpdate.
		/// </summary>
		[Editable("TextureAngleAddition", Group = "Texture")]
		public MovingPhysicsRectangleTextureAngleAddition TextureAngleAddition
		{
			get;
			set;
		}

		[Description("The rectangle reacts to changes in the availability of this progress key.")]
		[Category("Movement")]
		[Editable("ProgressKey", DefaultValue = null)]
		public string ListenedProgressKey
		{
			get;
			set;
		}

		[Description("The the it takes for the rectangle to change it's state when ListenedProgressKey is added.")]
		[Editable("ProgressKeyFadeTime", DefaultValue = 1f)]
		[Category("Movement")]
		public float ProgressKeyFadeTime
		{
			get;
			set;
		}

		[Category("Etc")]
		[Editable("SoundXOffset", DefaultValue = 0f)]
		public float SoundXOffset
		{
			get;
			set;
		}

		[Editable("MovementSoundVolumeMultiplier", DefaultValue = 1f)]
		public float MovementSoundVolumeMultiplier
		{
			get;
			set;
		}

		[Browsable(false)]
		[Editable("Face")]
		public int Face
		{
			get;
			set;
		}
		
		public MovingPhysicsRectangle()
			: base(new Vector3D(0, 0, 0), 3, 3, 10f, PhysicsCollisionGroup.OnlyTouchGround, true)
		{
			this.CollidesWithWalls = true;

			ShaderTextureObj = new ShaderTextureRenderData(tex2);
			this.NormalmappedDrawList.Add(ShaderTextureObj);

			texture = MovingPhysicsRectangleTexture.WideBlock;
			
			BoundingShape = OBRect2D.FromTexture(texBlack3x3, this.Position, this.ZAngle);

			// 4·0.5·128/2/3 ≈ 42.67, which stretches the 3-unit base rectangle to 128 units.
			XScale = 4f * 0.5f * 128 / 2.0f / 3;
			YScale = 4f * 0.5f * 128 / 2.0f / 3;

			XScale = XScale;
			YScale = YScale;

			OpenOffset = 128 * 4;
			MovementSpeed = 100;
			MaxMovementForce = 1000;
			MovementSoundVolumeMultiplier = 1;

			this.isUpdatedAlways = true;

			Face = (int)FacingDirection.Right;
			TextureXScalePromille = 1000;
			TextureYScalePromille = 1000;
			FinalFadeState = FadeState.Out;
			ProgressKeyFadeTime = 1;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (gameController != null && joint != null)
			{
				if (fadeState == FadeState.In)
				{
					joint.MotorSpeed = MovementSpeed * Face;
					if (PreciseMovement)
					{
						// With OpenOffset 512, the motor stops once translation passes 508.
						if (joint.JointTranslation > OpenOffset - 4)
						{
							joint.MotorSpeed = 0;
							fadeState = FadeState.None;
						}
					}
				}
				else if (fadeState == FadeState.Out)
				{
					joint.MotorSpeed = -MovementSpeed * Face;
					if (PreciseMovement)
					{
						if (joint.JointTranslation < 4)
						{
							joint.MotorSpeed = 0;
							fadeState = FadeState.None;
						}
					}
				}

				// Target volume is the multiplier times the clamped default volume scaled by
				// |MotorSpeed| / MovementSpeed, so full speed reaches the default volume and a
				// stopped motor fades to 0 at rate 5.
				if (PhysicsBody.Velocity.Magnitude > 15)
				{
					sndPlayerMove.Volume = Matf.InterpolateTowardsValue(
						sndPlayerMove.Volume,
						MovementSoundVolumeMultiplier * Matf.ClampToZeroOneRange(sndPlayerMove.Sound.DefaultSoundPlayConfig.Volume * Math.Abs(joint.MotorSpeed) / MovementSpeed),
						deltaTime,
						5);
					sndPlayerMove.Position = position + new Vector2D(SoundXOffset, 0);
					if (!sndPlayerMove.IsPlaying)
					{
						sndPlayerMove.IsPlaying = true;
					}
				}
				else
				{
					sndPlayerMove.Volume = Matf.InterpolateTowardsValue(sndPlayerMove.Volume, 0, deltaTime, 5);
				}
			}

			base.Update(deltaTime, realDeltaTime);

			// Applied after base.Update so the pin overrides the physics result.
			if (useHackedPos)
			{
				Position = hackedPos;
			}

			ShaderTextureObj.Position = Position;
			ShaderTextureObj.Position.Z -= 5;
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			ShaderTextureObj.Angle = ZAngle + (int)TextureAngleAddition;
			Vector2D shaderScale = Scale;
			// Base factor 1.5/64 ≈ 0.0234 times the promille ratio. For a WideBlock with Scale
			// 42.67 on both axes at 0°, the sprite scale comes out at 0.16 by 0.6.
			float tgX = (1 / 64.0f * 1.5f) * TextureXScalePromille / 1000;
			float tgY = (1 / 64.0f * 1.5f) * TextureYScalePromille / 1000;

			switch (texture)
			{
				case MovingPhysicsRectangleTexture.WideBlock:
					if (TextureAngleAddition == MovingPhysicsRectangleTextureAngleAddition.Degrees_90
						|| TextureAngleAddition == MovingPhysicsRectangleTextureAngleAddition.Degrees_270)
					{
						// For 90° and 270° the axes are swapped before the texture factors are
						// applied, so each factor follows the rotated sprite.
						float xSwitch = shaderScale.X;
						shaderScale.X = shaderScale.Y;
						shaderScale.Y = xSwitch;
						shaderScale.X *= 0.16f * tgX;
						shaderScale.Y *= 0.6f * tgY;
					}
					else
					{
						shaderScale.X *= 0.16f * tgX;
						shaderScale.Y *= 0.6f * tgY;
					}
					break;
				case MovingPhysicsRectangleTexture.BigBlock:
					if (TextureAngleAddition == MovingPhysicsRectangleTextureAngleAddition.Degrees_90
						|| TextureAngleAddition == MovingPhysicsRectangleTextureAngleAddition.Degrees_270)
					{
						float xSwitch = shaderScale.X;
						shaderScale.X = shaderScale.Y;
						shaderScale.Y = xSwitch;
						shaderScale.X *= 0.28f * tgX;
						shaderScale.Y *= 0.38f * tgY;
					}
					else
					{
						shaderScale.X *= 0.28f * tgX;
						shaderScale.Y *= 0.38f * tgY;
					}
					break;
			}

			ShaderTextureObj.Scale = shaderScale;

			base.EditorUpdate(deltaTime, realDeltaTime);

			float edgeFactor = 1.05f;
			// The bounding shape is 5% larger than the body's scale.
			BoundingShape.XScale = XScale * edgeFactor;
			BoundingShape.YScale = YScale * edgeFactor;
		}

		public override void Remove()
		{
			if (sndPlayerMove != null)
			{
				sndPlayerMove.Remove();
				sndPlayerMove = null;
			}
			if (helperBody != null)
			{
				helperBody.Remove();
			}
			base.Remove();
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			if (IsRemoved)
			{
				return;
			}

			this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

			if (IsOpenedOnLevelStart)
			{
				fadeIntensity = 1;
			}

			// get the first position
			Vector3D pos3D = this.Position;
			Vector2D pos2D = pos3D.ToVector2D();

			// init physics
			PhysicsBody.Angle = this.ZAngle;
			// The slide axis is local X rotated by -ZAngle, matching the body's angle.
			Vector2D axis = new Vector2D(1, 0);
			axis.Rotate(-Matf.ToRadians(this.ZAngle));
			helperBody = PhysicsManager.Core.CreateBody2DCircle(1, 1, PhysicsCollisionGroup.DoNotUse);
			helperBody.IsStatic = true;
			helperBody.Position = pos2D;
			joint = PhysicsManager.JointFactory.PrismaticJoint(helperBody, PhysicsBody, Vector2D.Zero, axis);
			joint.MotorEnabled = true;
			joint.LimitEnabled = true;
			joint.MaxMotorForce = MaxMovementForce;
			if (OpenOffset < 0)
			{
				joint.LowerLimit = OpenOffset;
				joint.UpperLimit = 0;
			}
			else
			{
				joint.LowerLimit = 0;
				joint.UpperLimit = OpenOffset;
			}

			if (!CollidesWithWalls)
			{
				PhysicsBody.CollidesWithGroup = (short)-10;
			}

			// A 3 by 3 square matching the base rectangle.
			ShapePolyOrig = new Vector2D[] {
				new Vector2D(-1.5f, -1.5f),
				new Vector2D(1.5f, -1.5f),
				new Vector2D(1.5f, 1.5f),
				new Vector2D(-1.5f, 1.5f)
			};

			IsShadowCaster = true;

			// The sound is created stopped; Update starts it once the body moves faster than 15,
			// and the random playback speed between 0.95 and 1.05 varies pitch per block.
			sndPlayerMove = SoundManager.Core.Play(Program.Assets.sndMovingWall, this.Position, 0);
			sndPlayerMove.IsPlaying = false;
			sndPlayerMove.Volume = 1f;
			sndPlayerMove.PlaybackSpeed = Matf.Random.Float(0.95f, 1.05f);

			// With the key already held at load, the block jumps to its final end, and travel is
			// narrowed to the 3 units at that end. When FinalFadeState is not Out, the block moves
			// OpenOffset along the axis, e.g. 512 to the right at ZAngle 0.
			if (!string.IsNullOrEmpty(ListenedProgressKey)
				&& ProfileManager.CurrentProfile.IsProgressKeyAvailable(ListenedProgressKey)
				&& !hasStartedFading)
			{
				Vector3D finalPosition = this.Position;
				if (FinalFadeState != FadeState.Out)
				{
					joint.LowerLimit = OpenOffset - 3;
					joint.UpperLimit = OpenOffset;
					finalPosition += new Vector2D(OpenOffset, 0).Rotated(-Matf.ToRadians(this.ZAngle));
				}
				else
				{
					joint.LowerLimit = 0;
					joint.UpperLimit = 3;
				}
				PhysicsBody.Position = finalPosition.ToVector2D();
				hackedPos = finalPosition;
				useHackedPos = true;
				hasStartedFading = true;
			}
		}

		[Editable("TriggerGroupName")]
		public string TriggableGroupName
		{
			get;
			set;
		}

		public void OnTriggerTrue()
		{
			// Triggers are ignored once any fade has started.
			if (!hasStartedFading)
			{
				fadeState = FadeState.In;
			}
		}

		public void OnTriggerFalse()
		{
			if (!hasStartedFading)
			{
				fadeState = FadeState.Out;
			}
		}

		public void OnTriggerTrue(TriggerMessage msg)
		{
		}

		public void OnTriggerFalse(TriggerMessage msg)
		{
		}

		public bool IsLethal(Vector2D CollidedPosition, bool onGround)
		{
			return false;
		}

		[Browsable(false)]
		private bool IsXPosFlipped
		{
			get
			{
				return true;
			}
		}

		public void FadeOut(float fadeTime)
		{
			// Drives toward FinalFadeState at speed 1 / fadeTime, so 0.5 gives 2 and 0 is floored
			// to 0.00001, giving 100000. It also restores the full joint limits and releases the
			// pin.
			hasStartedFading = true;
			fadeState = FinalFadeState;
			MovementSpeed = 1 / Math.Max(0.00001f, fadeTime);
			useHackedPos = false;
			if (joint != null)
			{
				if (OpenOffset < 0)
				{
					joint.LowerLimit = OpenOffset;
					joint.UpperLimit = 0;
				}
				else
				{
					joint.LowerLimit = 0;
					joint.UpperLimit = OpenOffset;
				}
			}
		}

		public void FadeIn(float fadeTime)
		{
			hasStartedFading = true;
			// Drives the opposite way from FinalFadeState, with the same speed, limit and pin
			// handling as FadeOut.
			fadeState = FinalFadeState == FadeState.In ? FadeState.Out : FadeState.In;
			MovementSpeed = 1 / Math.Max(0.00001f, fadeTime);
			useHackedPos = false;
			if (joint != null)
			{
				if (OpenOffset < 0)
				{
					joint.LowerLimit = OpenOffset;
					joint.UpperLimit = 0;
				}
				else
				{
					joint.LowerLimit = 0;
					joint.UpperLimit = OpenOffset;
				}
			}
		}

		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			// Passes 1 / ProgressKeyFadeTime as the fade time, so MovementSpeed ends up equal to
			// ProgressKeyFadeTime: a value of 2 gives fade time 0.5 and speed 2.
			if (changeEvent.Existed && string.Equals(changeEvent.Key, ListenedProgressKey))
			{
				FadeOut(1 / Math.Max(0.00001f, ProgressKeyFadeTime));
			}
		}
	}
}
