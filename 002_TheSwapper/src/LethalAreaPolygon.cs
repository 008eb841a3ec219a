/*
 * Turns an editable polygon into an area that kills, damages or fades out characters. EditorUpdate
 * rebuilds poly, a world-space copy of the shape's vertices, whenever the shape was edited or the
 * entity moved or rotated. Update calls it every frame, then tests the player and each clone
 * against poly at the body and head points. Init stores the controller and the bounds of poly,
 * which are used to scatter vortex particles when clones are spared.
 */
using System;
using TE;
using AdvanceMath;
using System.ComponentModel;
using System.Reflection;

namespace TheSwapper
{
	[EditorIcon("action_editoricon")]
	[Obfuscation(Feature = "properties renaming")]
	[Editable("LethalAreaPolygon", Group = "Dynamic:Areas", Info = "An area which kills the player.", EditorImageName = "action_editoricon")]
	public class LethalAreaPolygon : Entity, IPolygonEntity, IInitializable, ITransformationAttachable, IDontFlipXOnEditor
	{
		// Damage types
		public enum DamageTypeEnum
		{
			Default = 0,
			Fire = 1,
			Laser = 2,
			Electricity = 3,
			KnockedOutOfSight = 4
		}

		/// <summary>
		/// Initial bounding rectangle, 128 square, with its centre offset at half the width and
		/// height.
		/// </summary>
		const float START_WIDTH = 128F;
		const float START_HEIGHT = 128F;

		/// <summary>
		/// All containment tests use this array: PolygonShape's vertices rotated by -ZAngle and
		/// moved to Position.
		/// </summary>
		AdvanceMath.Vector2D[] poly;
		Polygon2D polygonShape;
		/// <summary>
		/// Last ZAngle seen by EditorUpdate, used to detect rotation.
		/// </summary>
		float prevAngle;

		GameControllerBaseImpl gameController;
		float timeSinceLastParticle;
		/// <summary>
		/// Computed once in Init, so particle sampling uses the area poly covered at that moment.
		/// </summary>
		Bounds bounds;

		// Editable properties
		public bool edited = true;
		
		/// <summary>
		/// True kills characters with the body or head point inside or on the edge; false kills
		/// characters with both points outside.
		/// </summary>
		[EditableAttribute("KillPlayerWhenInside", DefaultValue = true)]
		[Category("Poly")]
		public bool KillWhenInside { get; set; }
		
		[EditableAttribute("DoesNotKillClones", DefaultValue = false)]
		[Category("Poly")]
		public bool DoesNotKillClones { get; set; }
		
		[EditableAttribute("DoesNotKillPlayer", DefaultValue = false)]
		[Category("Poly")]
		public bool DoesNotKillPlayer { get; set; }
		
		[EditableAttribute("FadesInsteadOfKilling", DefaultValue = false)]
		[Category("Poly")]
		public bool FadesInsteadOfKilling { get; set; }
		
		[EditableAttribute("DamageType", DefaultValue = DamageTypeEnum.Default)]
		[Category("Poly")]
		public DamageTypeEnum DamageType { get; set; }
		
		/// <summary>
		/// If either force component is non-zero the character dies of impact with this vector; if
		/// both are 0 it dies casually.
		/// </summary>
		[EditableAttribute("ImpactForceX", DefaultValue = 0.0F)]
		[Category("Poly")]
		public float ImpactForceX { get; set; }
		
		[EditableAttribute("ImpactForceY", DefaultValue = 0.0F)]
		[Category("Poly")]
		public float ImpactForceY { get; set; }
		
		[Browsable(false)]
		[EditableAttribute("PolygonShape")]
		public Polygon2D PolygonShape
		{
			get
			{
				return polygonShape;
			}
			set
			{
				// poly holds the untransformed vertices until EditorUpdate transforms them.
				polygonShape = value;
				poly = polygonShape.ToArray();
			}
		}
		
		TransformationAttachmentHandler attachmentHandler;
		
		public LethalAreaPolygon()
		{
			DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.Polygon);
			ForwardDrawBufferList.Add(DrawBuffer);
			BoundingShape = new OBRect2D(XPosition, YPosition, START_WIDTH, START_HEIGHT, START_WIDTH / 2, START_HEIGHT / 2, ZPosition, ZAngle);

			isUpdatedAlways = true;
			KillWhenInside = true;

			// Default shape is a 600x600 square centred on the entity.
			PolygonShape = new Polygon2D();
			PolygonShape.AddVertice(new Vector2D(-300, -300));
			PolygonShape.AddVertice(new Vector2D(300, -300));
			PolygonShape.AddVertice(new Vector2D(300, 300));
			PolygonShape.AddVertice(new Vector2D(-300, 300));
			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// Do not update in editor mode
			if (Globals.inEditor)
			{
				return;
			}

			// Calling EditorUpdate during play keeps poly following the entity when it moves or
			// rotates.
			EditorUpdate(deltaTime, realDeltaTime);

			if (gameController != null) {
				if (!DoesNotKillPlayer && gameController.playerCharacter != null) {
					CheckForCharacterCollisions(gameController.playerCharacter);
				}
				
				if (!DoesNotKillClones) {
					// Walks the character list from the last index down and checks only clones;
					// the player is checked separately above.
					int len = gameController.CharacterEntities.Count - 1;
					for (int i = len; i >= 0; --i){
						ICharacterControllable c = gameController.CharacterEntities[i];
						if (c.IsClone) {
							CheckForCharacterCollisions(c);
						}
					}
				}
			}
			// If this poly doesn't kill the clones visualize the poly with draping vortex particles
			const float duration = 0.1F;

			// Accumulates time and spawns one particle per 0.1 s: a 0.25 s frame spawns two and
			// carries 0.05 s over.
			if (DoesNotKillClones) {
				timeSinceLastParticle += deltaTime;
				while (timeSinceLastParticle > duration) {
					timeSinceLastParticle -= duration;
					SpawnParticleInsidePoly();
				}
			}
			base.Update(deltaTime, realDeltaTime);
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			// edited starts true, so the first call always builds poly.
			if (edited || Position != PrevPosition || ZAngle != prevAngle)
			{
				poly = PolygonShape.ToArray();
				
				// Rotate and translate the polygon
				PolygonMath.RotateVertices(ref poly, -Matf.ToRadians(ZAngle));
				PolygonMath.TranslateVertices(ref poly, Position.ToVector2D());
				
				edited = false;
			}
			prevAngle = ZAngle;
		}

		void CheckForCharacterCollisions(ICharacterControllable character)
		{
			Vector3D pos = character.Position;
			Vector2D pos2D = pos.ToVector2D();
			var head = character.HeadPosition.ToVector2D();

			// Edge points count as inside, and either the body point or the head point is enough.
			if (PolygonMath.ContainsInclusive(poly, ref pos2D) || PolygonMath.ContainsInclusive(poly, ref head))
			{
				if (KillWhenInside)
				{
					OnCollidesCharacter(character);
				}
			}
			else if (!KillWhenInside)
			{
				OnCollidesCharacter(character);
			}
		}

		void OnCollidesCharacter(ICharacterControllable character)
		{
			if (FadesInsteadOfKilling)
			{
				character.SetScriptedMovementFadeOutAndRemove();
				return;
			}
			character.SetDamageEffect(DamageType);
			character.TransferMomentumToRagdollFeet = true;
			if (Math.Abs(ImpactForceX) > 0.0F || Math.Abs(ImpactForceY) > 0.0F)
			{
				character.DieOfImpact(new Vector2D(ImpactForceX, ImpactForceY));
			}
			else {
				character.DieCasually();
			}
		}

		void SpawnParticleInsidePoly()
		{
			// Rejection sampling inside bounds: if all 10 random points fall outside the polygon,
			// no particle spawns this tick.
			const int MAX_TRIES = 10;
			for (int i = 0; i < MAX_TRIES; i++)
			{
				var pos = Matf.Random.PointInsideBounds(bounds);
				if (PolygonMath.ContainsInclusive(poly, ref pos))
				{
					// Each vortex runs from the sampled point to a point offset by a random vector
					// with components from -10 to 10.
					new ParticleVortexDistortion(pos.ToVector3D(0f), pos.ToVector3D(0f) + Matf.Random.Vector2D(-10, 10));
					return;
				}
			}
		}

		#region IPolygonEntity implementation

		/// <summary>
		/// Vertex edits set edited so that the next EditorUpdate rebuilds poly.
		/// </summary>
		public void AddVertice(Vector2D pos, int at)
		{
			PolygonShape.AddVertice(pos, at);
			edited = true;
		}

		public void RemoveVertice(int at)
		{
			PolygonShape.RemoveVertice(at);
			edited = true;
		}

		[Browsable(false)]
		public int VerticeCount
		{
			get { return PolygonShape.vertices.Count; }
		}

		[Browsable(false)]
		public Polygon2D Polygon2D { get { return PolygonShape; } }

		[Browsable(false)]
		public Vector2D[] TransformedVertices { get { return poly; } }

		public void UpdatePoly() { edited = true; }

		[Browsable(false)]
		public bool AffectsMapPoly { get { return false; } }

		[Browsable(false)]
		public bool SubstractedFromMapPolygon { get { return false; } }

		[Browsable(false)]
		public bool IsVisibleInMapIfPlayerNotInSameRoom { get { return false; } }

		[Browsable(false)]
		public PolygonEntityData PolygonEntityExtraData
		{
			get { return null; }
		}

		#endregion

		#region Misc methods

		/// <summary>
		/// Render for debugging purpose.
		/// </summary>
		public void DebugRender(ColorF color)
		{
			Polygon2D.DebugRender(poly, ZPosition, ColorF.Orange, color);
		}
		#endregion
		
		#region IInitializable implementation

		public void Init(TE.GameControllerBase gameControllerThatInitializes)
		{
			// A direct cast, so a controller of any other type throws InvalidCastException.
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
			
			bounds = new Bounds();
			// Bounds start at minimum values and then grow to fit every vertex in poly.
			bounds.SetComponentsToMinimumValues();
			PolygonMath.ExpandBounds(bounds, poly);
		}

		#endregion
		
		#region ITransformationAttachable implementation
		
		public TransformationAttachmentHandler GetAttachmentHandler()
		{
			// Created on first request and reused afterwards.
			if (attachmentHandler == null)
				attachmentHandler = new TransformationAttachmentHandler(this);
			return attachmentHandler;
		}
		
		#endregion

		#region IDontFlipXOnEditor implementation

		public void OnFlipXScale()
		{
			// Flips the untransformed shape; poly changes only when a later EditorUpdate rebuilds
			// it.
			PolygonShape.FlipAroundX();
		}

		[Browsable(false)]
		public bool IsXPosFlipped
		{
			get { return true; }
		}

		#endregion
	}
}
