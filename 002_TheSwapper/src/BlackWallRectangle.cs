/*
 * Two black rectangular wall entities share one setup: a 128 by 128 oriented rectangle as the
 * bounding shape, a four-vertex triangle-strip draw buffer, and a matching local polygon. When the
 * wall's Z lies strictly between -25 and 25, a static rectangle physics body sized by the scale is
 * created. Otherwise any body is removed and shadow casting is turned off. The editable wall
 * rebuilds its body and quad in EditorUpdate on the first call and whenever position, angle or
 * scale changes. The uneditable wall rebuilds them in Init. Both remove their body in Remove
 * before calling the base removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using TE;
using TE.Graphics;


namespace TheSwapper
{
	[Editable( "BlackWall",
	Info = "A basic wall piece. If it's Z is set to range [-25,25] it acts as a physics body and shadow caster.",
	EditorImageName = "furry", Group = "Dynamic:Collidables" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class BlackWallRectangle : Entity, ISwapperBulletCollidable, IDontFlipXOnEditor
	{
		/// <summary>
		/// Unscaled size in world units. The physics body is this size times XScale and YScale, so
		/// a scale of 2 by 0.5 gives a 256 by 64 body.
		/// </summary>
		public static readonly float startWidth = 128;
		public static readonly float startHeight = 128;



		/// <summary>
		/// Exists only while |Z| &lt; 25. The Friction and Restitution setters push their new
		/// values to it when it exists.
		/// </summary>
		IPhysicsBody body;
		float friction = 3f;

		PhysicsMaterialType material = PhysicsMaterialType.Default;
		float restitution = 0f;


		/// <summary>
		/// True, the first time it is edited.
		/// </summary>
		public bool edited = true;

		/// <summary>
		/// These hold the values from the previous EditorUpdate and are compared with the current
		/// ones to detect edits. PrevPosition plays the same role for position.
		/// </summary>
		float prevAngle = 0f;
		Vector2D scalePrev = default( Vector2D );
		
		
		



		public BlackWallRectangle()
		{
			DrawBuffer = GraphicsManager.Core.CreateDrawBuffer( 4, ShapeDrawMode.TriangleStrip );
			ForwardDrawBufferList.Add( DrawBuffer );


			// Centred on the entity position, with the pivot at the rectangle's middle (half width
			// and half height). EditorUpdate reads its corners to build the quad.
			BoundingShape = new OBRect2D( XPosition, YPosition, startWidth, startHeight, startWidth * 0.5f, startHeight * 0.5f, ZPosition, ZAngle );

			IsShadowCaster = true;

			// Local corners at plus or minus 64 around the centre, listed in order around the
			// rectangle.
			ShapePolyOrig = new Vector2D[]
			{
				new Vector2D( -startWidth / 2, -startHeight / 2 ),
				new Vector2D( startWidth / 2, -startHeight / 2 ),
				new Vector2D( startWidth / 2, startHeight / 2 ),
				new Vector2D( -startWidth / 2, startHeight / 2 )
			};
		}







		/// <summary>
		/// Gets or sets the friction of the physics body.
		/// </summary>
		[Editable( "Friction", DefaultValue = 3 )]
		public float Friction
		{
			get
			{
				return friction;
			}
			set
			{
				friction = value;
				if ( body != null )
				{
					body.Friction = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the restitution/bouncyness of the physics body.
		/// </summary>
		[Editable( "Restitution", DefaultValue = 0 )]
		public float Restitution
		{
			get
			{
				return restitution;
			}
			set
			{
				restitution = value;
				if ( body != null )
				{
					body.Restitution = value;
				}
			}
		}

		
		/// <summary>
		/// Gets or sets the physics material of the physics body.
		/// </summary>
		[Editable( "PhysicsMaterial", DefaultValue = PhysicsMaterialType.Default )]
		public PhysicsMaterialType PhysicsMaterial
		{
			get
			{
				return material;
			}
			set
			{
				material = value;
			}
		}
		
		
		






		public override void EditorUpdate( float deltaTime, float realDeltaTime )
		{
			// Rebuilding only on change keeps the body from being recreated every editor frame.
			// Because edited starts true, the first call always builds.
			if ( edited || Position != PrevPosition || ZAngle != prevAngle || Scale != scalePrev )
			{
				// A Z of exactly 25 or -25 falls into the else branch: no body and no shadow.
				if ( Math.Abs( ZPosition ) < 25 )
				{
					IsShadowCaster = true;

					if ( !IsRemoved )
					{
						// The old body is removed before a new one is created, so an edit replaces
						// the body rather than adding a second one.
						if ( body != null )
						{
							body.Remove();
						}
						// Clamping keeps the body dimensions positive. A zero or negative scale
						// becomes 0.01, which gives a side of 1.28 units.
						XScale = Math.Max( 0.01f, XScale );
						YScale = Math.Max( 0.01f, YScale );
						body = PhysicsManager.Core.CreateBody2DRectangle( startWidth * XScale, startHeight * YScale, 1, PhysicsCollisionGroup.Default );
						body.Position = Position.ToVector2D();
						body.Angle = ZAngle;
						body.BodyType = PhysicsBodyType.Static;
						body.CollidesWithGroup = -10;
						body.ParentEntity = this;

						// Concrete and SoftWet map to their ground materials. Default and any
						// other value get the metal ground material.
						switch ( material )
						{
							case PhysicsMaterialType.Concrete:
								body.PhysicsMaterial = Program.Assets.physicsMaterialConcreteGround;
								break;
							case PhysicsMaterialType.SoftWet:
								body.PhysicsMaterial = Program.Assets.physicsMaterialSoftWetGround;
								break;
							default:
								body.PhysicsMaterial = Program.Assets.physicsMaterialMetalGround;
								break;
						}
					}
				}
				else
				{
					IsShadowCaster = false;
					if ( body != null )
					{
						body.Remove();
						body = null;
					}
				}

				DrawBuffer.Clear();

				// The cast relies on the bounding shape still being the OBRect2D set in the
				// constructor; any other shape type throws InvalidCastException.
				OBRect2D bs = (OBRect2D)BoundingShape;

				float zOffset = ZPosition;
				// Outside the editor, a wall at Z 0 is drawn at Z -6. In the editor it stays at 0.
				if ( zOffset == 0 && Globals.inEditor == false )
				{
					zOffset -= 6;
				}
				// Four black vertices taken from the bounding rectangle's corners fill the strip.
				DrawBuffer.AddVertice( bs.UpperLeftCorner.ToVector3D( zOffset ), ColorF.Black );
				DrawBuffer.AddVertice( bs.UpperRightCorner.ToVector3D( zOffset ), ColorF.Black );
				DrawBuffer.AddVertice( bs.LowerRightCorner.ToVector3D( zOffset ), ColorF.Black );
				DrawBuffer.AddVertice( bs.LowerLeftCorner.ToVector3D( zOffset ), ColorF.Black );

				edited = false;
			}
			// These are stored outside the if, so the next call compares against this frame's
			// values even when nothing was rebuilt.
			prevAngle = ZAngle;
			scalePrev = Scale;

			PrevPosition = Position;
		}

		/// <summary>
		/// The physics body is removed first so it does not outlive the entity.
		/// </summary>
		public override void Remove()
		{
			if ( body != null )
			{
				body.Remove();
				body = null;
			}
			base.Remove();
		}






		#region Methods
		#region ISwapperBulletCollidable methods

		[Editable( "SwapperTriggerGroupName", DefaultValue = "" )]
		public string TriggerGroupTriggeredOnSwapperCollision { get; set; }

		[Editable( "SwapperHitscanTriggerGroupName", DefaultValue = "" )]
		public string TriggerGroupTriggeredOnSwapperHitscanCollision { get; set; }

		#endregion
		#region IDontFlipXOnEditor methods

		public void OnFlipXScale()
		{
		}

		/// <summary>
		/// Always reports true, and OnFlipXScale does nothing.
		/// </summary>
		public bool IsXPosFlipped
		{
			get
			{
				return true;
			}
		}

		#endregion
		#endregion
	}





	/// <summary>
	/// A runtime wall without editor attributes or change tracking. Init builds the body and quad
	/// from the current transform. Its material field is fixed at Default, so Init always picks the
	/// metal ground material.
	/// </summary>
	public class BlackWallRectangleUneditable : Entity, IInitializable
	{
		public static readonly float startWidth = 128;
		public static readonly float startHeight = 128;



		IPhysicsBody body;
		float friction = 3f;
		readonly PhysicsMaterialType material = PhysicsMaterialType.Default;
		float restitution = 0f;



		public BlackWallRectangleUneditable()
		{
			DrawBuffer = GraphicsManager.Core.CreateDrawBuffer( 4, ShapeDrawMode.TriangleStrip );
			ForwardDrawBufferList.Add( DrawBuffer );


			BoundingShape = new OBRect2D( XPosition, YPosition, startWidth, startHeight, startWidth * 0.5f, startHeight * 0.5f, ZPosition, ZAngle );

			IsShadowCaster = true;

			ShapePolyOrig = new Vector2D[]
			{
				new Vector2D( -startWidth / 2, -startHeight / 2 ),
				new Vector2D( startWidth / 2, -startHeight / 2 ),
				new Vector2D( startWidth / 2, startHeight / 2 ),
				new Vector2D( -startWidth / 2, startHeight / 2 )
			};
		}







		/// <summary>
		/// Gets or sets the friction of the physics body.
		/// </summary>
		public float Friction
		{
			get
			{
				return friction;
			}
			set
			{
				friction = value;
				if ( body != null )
				{
					body.Friction = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the restitution/bouncyness of the physics body.
		/// </summary>
		public float Restitution
		{
			get
			{
				return restitution;
			}
			set
			{
				restitution = value;
				if ( body != null )
				{
					body.Restitution = value;
				}
			}
		}
		






		public override void Remove()
		{
			if ( body != null )
			{
				body.Remove();
				body = null;
			}
			base.Remove();
		}






		#region Methods
		#region IInitializable

		public void Init( GameControllerBase gameControllerThatInitializes )
		{
			// Same Z rule as the editable wall. In the |Z| < 25 branch, IsShadowCaster stays at
			// the true set in the constructor.
			if ( Math.Abs( ZPosition ) < 25 )
			{
				if ( !IsRemoved )
				{
					if ( body != null )
					{
						body.Remove();
					}
					XScale = Math.Max( 0.01f, XScale );
					YScale = Math.Max( 0.01f, YScale );
					body = PhysicsManager.Core.CreateBody2DRectangle( startWidth * XScale, startHeight * YScale, 1, PhysicsCollisionGroup.Default );
					body.Position = Position.ToVector2D();
					body.Angle = ZAngle;
					body.BodyType = PhysicsBodyType.Static;
					body.CollidesWithGroup = -10;

					switch ( material )
					{
						case PhysicsMaterialType.Concrete:
							body.PhysicsMaterial = Program.Assets.physicsMaterialConcreteGround;
							break;
						default:
							body.PhysicsMaterial = Program.Assets.physicsMaterialMetalGround;
							break;
					}
				}
			}
			else
			{
				IsShadowCaster = false;
				if ( body != null )
				{
					body.Remove();
					body = null;
				}
			}

			DrawBuffer.Clear();

			OBRect2D bs = (OBRect2D)BoundingShape;

			// Unlike the editable wall, no -6 Z offset is applied at Z 0.
			DrawBuffer.AddVertice( bs.UpperLeftCorner.ToVector3D( ZPosition ), ColorF.Black );
			DrawBuffer.AddVertice( bs.UpperRightCorner.ToVector3D( ZPosition ), ColorF.Black );
			DrawBuffer.AddVertice( bs.LowerRightCorner.ToVector3D( ZPosition ), ColorF.Black );
			DrawBuffer.AddVertice( bs.LowerLeftCorner.ToVector3D( ZPosition ), ColorF.Black );
		}

		#endregion
		#endregion
	}
}
