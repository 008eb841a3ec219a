using System.ComponentModel;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	/// <summary>
	/// A lift platform that travels between its down position, where it is placed, and its up
	/// position UpOffset above it. OnTriggerTrue sends it up and OnTriggerFalse sends it down; a
	/// JumpToPositionUp or JumpToPositionDown message (LiftPositionSetterTrigger) puts it there at
	/// once.
	/// </summary>
	[Editable("LiftOld",
		Group = "Dynamic:Lifts",
		EditorImageName = "door_editoricon")]
	[EditorIcon("door_editoricon")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class LiftOld : Physicalized, IInitializable, ITriggable
	{
		/// <summary>
		/// General progress key recorded once the first lift is used; IsAnyLiftUsedBefore reads it
		/// back from the current profile.
		/// </summary>
		private const string PROGRESS_KEY_IS_LIFT_USED_BEFORE = "lift_used";

		private static readonly IShaderTexture tex = GraphicsManager.GetShaderTexture("moving_block2");
		private static readonly ITexture texBlack3x3 = GraphicsManager.GetTexture("black3x3");

		private GameControllerBaseImpl gameController;
		private ISoundPlayer sndPlayerMove;
		private Vector2D downPosition;
		private Vector2D upPosition;

		public LiftOld()
			: base(new Vector3D(0, 0, 0), 3, 3, 10f, PhysicsCollisionGroup.OnlyTouchGround, true)
		{
			ShaderTextureObj = new ShaderTextureRenderData(tex);
			this.NormalmappedDrawList.Add(ShaderTextureObj);

			BoundingShape = OBRect2D.FromTexture(texBlack3x3, this.Position, this.ZAngle);

			// The base shape is 3 units square, so the default platform is 256 by 32.
			XScale = 256 / 3f;
			YScale = 32 / 3f;

			UpOffset = 512;
			MovementSpeed = 200;

			this.isUpdatedAlways = true;
		}

		/// <summary>
		/// Gets whether any lift has been used.
		/// </summary>
		[Browsable(false)]
		public static bool IsAnyLiftUsedBefore
		{
			get
			{
				return ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(PROGRESS_KEY_IS_LIFT_USED_BEFORE);
			}
		}

		/// <summary>
		/// True while the lift is at its up position or on its way there.
		/// </summary>
		[Browsable(false)]
		public bool IsUp { get; private set; }

		[Category("Movement")]
		[Editable("UpOffset", DefaultValue = 512)]
		public float UpOffset { get; set; }

		[Category("Movement")]
		[Editable("MovementSpeed", DefaultValue = 200)]
		public float MovementSpeed { get; set; }

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (gameController != null)
			{
				// The kinematic body is carried by its velocity and stops exactly at the target
				// end once it is less than one step away.
				Vector2D toTarget = (IsUp ? upPosition : downPosition) - PhysicsBody.Position;
				if (toTarget.Magnitude <= MovementSpeed * deltaTime)
				{
					PhysicsBody.Position = IsUp ? upPosition : downPosition;
					PhysicsBody.Velocity = Vector2D.Zero;
					sndPlayerMove.IsPlaying = false;
				}
				else
				{
					toTarget.Magnitude = MovementSpeed;
					PhysicsBody.Velocity = toTarget;
					sndPlayerMove.Position = Position;
					if (!sndPlayerMove.IsPlaying)
					{
						sndPlayerMove.IsPlaying = true;
					}
				}
			}

			base.Update(deltaTime, realDeltaTime);

			Position = PhysicsBody.Position.ToVector3D(ZPosition);

			ShaderTextureObj.Position = Position;
			ShaderTextureObj.Position.Z -= 5;
			ShaderTextureObj.Angle = ZAngle;
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			// Drawn with the wide block texture at the same scale factors as
			// MovingPhysicsRectangle.
			ShaderTextureObj.Scale = new Vector2D(XScale * 0.16f * 1.5f / 64, YScale * 0.6f * 1.5f / 64);

			base.EditorUpdate(deltaTime, realDeltaTime);
		}

		public override void Remove()
		{
			if (sndPlayerMove != null)
			{
				sndPlayerMove.Remove();
				sndPlayerMove = null;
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

			// The up end lies UpOffset along the lift's own up axis (negative Y).
			downPosition = Position.ToVector2D();
			upPosition = downPosition + new Vector2D(0, -UpOffset).Rotated(-Matf.ToRadians(ZAngle));

			PhysicsBody.Angle = this.ZAngle;
			PhysicsBody.Position = downPosition;
			PhysicsBody.IsStatic = false;
			PhysicsBody.BodyType = PhysicsBodyType.Kinematic;

			IsShadowCaster = true;

			// Started at volume 0 and paused, so Update only has to toggle IsPlaying.
			sndPlayerMove = SoundManager.Core.Play(Program.Assets.sndLiftMove, this.Position, 0);
			sndPlayerMove.IsPlaying = false;
			sndPlayerMove.Volume = 1f;
		}

		/// <summary>
		/// Puts the lift at once at its up or down end.
		/// </summary>
		void JumpToPosition(bool up)
		{
			IsUp = up;
			PhysicsBody.Position = up ? upPosition : downPosition;
			PhysicsBody.Velocity = Vector2D.Zero;
			Position = PhysicsBody.Position.ToVector3D(ZPosition);
		}

		/// <summary>
		/// Sends the lift to the given end and records the first use when tips are set to show
		/// once.
		/// </summary>
		void MoveTo(bool up)
		{
			IsUp = up;

			if (gameController != null && !gameController.isLiftUsedBefore && PrivateConfig.DisplaySmallObjectInteractionTipsOnlyOnce)
			{
				gameController.isLiftUsedBefore = true;
				ProfileManager.CurrentProfile.AddGeneralProgressKey(PROGRESS_KEY_IS_LIFT_USED_BEFORE);
			}
		}

		#region ITriggable Members

		[Editable("TriggerGroupName")]
		public string TriggableGroupName
		{
			get;
			set;
		}

		public void OnTriggerTrue()
		{
			MoveTo(true);
		}

		public void OnTriggerFalse()
		{
			MoveTo(false);
		}

		public void OnTriggerTrue(TriggerMessage msg)
		{
			if (msg.messageType == TriggerMessageType.JumpToPositionUp)
			{
				JumpToPosition(true);
			}
			else if (msg.messageType == TriggerMessageType.JumpToPositionDown)
			{
				JumpToPosition(false);
			}
		}

		public void OnTriggerFalse(TriggerMessage msg)
		{
		}

		#endregion
	}
}
