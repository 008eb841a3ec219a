/*
 * Marks a polygon area in the editor as an obstacle. Its type picks a color and a localized
 * description stored in PolygonEntityExtraData. The shape is kept in local space; EditorUpdate
 * rebuilds a rotated and translated copy in poly when the shape was edited or the entity moved or
 * turned. Vertex edits and UpdatePoly set the edited flag to request that rebuild. Init computes
 * bounds from poly and then calls Remove on the entity at once, and Update does nothing.
 */
#region Using Statements
using System;
using System.ComponentModel;
using AdvanceMath;
using TE;
using TE.Geometrics;
using TE.Graphics;
#endregion

#region Nameless
namespace TheSwapper
{
	/// <summary>
	/// An area which kills the player.
	/// Polygon version
	/// </summary>
	[EditableAttribute("ObstacleAreaPolygon", Info = "An area which kills the player.", EditorImageName = "action_editoricon", Group = "Dynamic:Areas")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[EditorIcon("action_editoricon")]
	public class ObstacleAreaPolygon : Entity, IPolygonEntity, IInitializable, IDontFlipXOnEditor
	{
		readonly PhysicsMaterialType material;
		readonly float restitution;
		readonly float friction = 3;

		AdvanceMath.Vector2D[] poly;
		Polygon2D polygonShape;

		/// <summary>
		/// Starts true so the first EditorUpdate builds poly.
		/// </summary>
		public bool edited = true;
		float prevAngle = 0;
		float timeSinceLastParticle;

		#region Constructor
		const float START_WIDTH = 128;
		const float START_HEIGHT = 128;
		GameControllerBaseImpl gameController;

		ObstacleAreaPolygonType areaType;

		public ObstacleAreaPolygon()
		{
			// The bounding box starts at 128 by 128, while the default polygon below is a 600 by
			// 600 square centered on the origin.
			BoundingShape = new OBRect2D(XPosition, YPosition, START_WIDTH, START_HEIGHT, START_WIDTH / 2, START_HEIGHT / 2, ZPosition, ZAngle);
			isUpdatedAlways = true;
			// This is integer division, so Power starts at 10.
			Power = 100 / 10;

			// The setter copies poly while the shape is still empty. The four vertices added next
			// reach poly only through EditorUpdate or a later assignment.
			PolygonShape = new Polygon2D();
			PolygonShape.AddVertice(new AdvanceMath.Vector2D(-300, -300));
			PolygonShape.AddVertice(new AdvanceMath.Vector2D(300, -300));
			PolygonShape.AddVertice(new AdvanceMath.Vector2D(300, 300));
			PolygonShape.AddVertice(new AdvanceMath.Vector2D(-300, 300));

			// Must be created before IsVisibleProgressKey and AreaType are set, because both
			// setters write into it.
			PolygonEntityExtraData = new PolygonEntityData();
			PolygonEntityExtraData.isObstacleArea = true;
			IsVisibleProgressKey = "";
			if (Globals.inEditor)
			{
				// Outside the editor the AreaType setter runs only when something assigns it, so
				// color and description stay unset until then.
				AreaType = ObstacleAreaPolygonType.Default;
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}
		#endregion

		[Category("Area")]
		[Editable("AreaType")]
		public ObstacleAreaPolygonType AreaType
		{
			get
			{
				return areaType;
			}
			set
			{
				areaType = value;
				// The default branch is listed first but still only catches unmatched values.
				// Those leave the color and description unchanged.
				switch (areaType)
				{
					default:
						break;
					case ObstacleAreaPolygonType.Default:
						PolygonEntityExtraData.obstacleAreaColor = ColorF.Red;
						PolygonEntityExtraData.description = TranslationManager.Get("obstacle_description_default");
						break;
					case ObstacleAreaPolygonType.Vacuum:
						PolygonEntityExtraData.obstacleAreaColor = ColorF.DodgerBlueLight;
						PolygonEntityExtraData.description = TranslationManager.Get("obstacle_description_vacuum");
						break;
					case ObstacleAreaPolygonType.Radiation:
						PolygonEntityExtraData.obstacleAreaColor = ColorF.BlueViolet;
						PolygonEntityExtraData.description = TranslationManager.Get("obstacle_description_radiation");
						break;
					case ObstacleAreaPolygonType.Electrity:
						PolygonEntityExtraData.obstacleAreaColor = ColorF.Yellow;
						PolygonEntityExtraData.description = TranslationManager.Get("obstacle_description_electricity");
						break;

				}
			}
		}

		[Editable("Power")]
		[Category("Value")]
		public float Power { get; set; }

		[Category("Area")]
		[Editable("KillPlayerWhenInside", DefaultValue = false)]
		public bool AffectsWhenInside { get; set; }


		[Category("Area")]
		[Editable("DoesNotKillClones", DefaultValue = false)]
		public bool DoesNotAffectClones { get; set; }

		[Editable("IsVisibleProgressKey", DefaultValue = "")]
		public String IsVisibleProgressKey
		{
			get
			{
				return PolygonEntityExtraData.obstacleAreaVisiblityProgressKey;
			}
			set
			{
				PolygonEntityExtraData.obstacleAreaVisiblityProgressKey = value;
			}
		}

		[Editable("InvertedProgressBehaviour", DefaultValue = false)]
		public Boolean InvertedProgressBehaviour
		{
			get
			{
				return PolygonEntityExtraData.obstacleAreaInvertedProgressBehaviour;
			}
			set
			{
				PolygonEntityExtraData.obstacleAreaInvertedProgressBehaviour = value;
			}
		}

		[Editable("PolygonShape")]
		[Browsable(false)]
		public Polygon2D PolygonShape
		{
			get
			{
				return polygonShape;
			}
			set
			{
				polygonShape = value;
				poly = polygonShape.ToArray();
			}
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			// Rebuilds only when the edited flag is set, the position differs from PrevPosition,
			// or the angle differs from the one saved below.
			if (edited || Position != PrevPosition || ZAngle != prevAngle)
			{
				poly = PolygonShape.ToArray();
				// Rotates by -ZAngle in radians before translating by the 2D position, so the
				// local shape turns around the entity's origin.
				PolygonMath.RotateVertices(ref poly, -Matf.ToRadians(ZAngle));
				PolygonMath.TranslateVertices(ref poly, Position.ToVector2D());
				edited = false;
			}
			prevAngle = ZAngle;
		}

		private void SpawnParticleInsidePoly()
		{
			const int TRYS = 10;
			// Tries up to 10 random points in the bounds set by Init. If none lands inside the
			// polygon, no particle is spawned.
			for (int i = 0; i < TRYS; i++)
			{
				var point = Matf.Random.PointInsideBounds(bounds);
				if (PolygonMath.ContainsInclusive(poly, ref point))
				{
					new ParticleVortexDistortion(point.ToVector3D(0), point.ToVector3D(0) + Matf.Random.Vector2D(-10, 10));
					break;
				}
			}
		}

		/// <summary>
		/// Make this obstacle affect a mob
		/// </summary>
		/// <param name="character">Character to kill.</param>
		/// <param name="deltatimeSeconds">Deltatim in seconds.</param>
		private void Affect(ICharacterControllable character, float deltatimeSeconds)
		{
			//Add area damage
			character.TakeAreaDamage(AreaType, deltatimeSeconds * Power);


		}

		public void AddVertice(Vector2D pos, int at)
		{
			// Setting edited makes the next EditorUpdate rebuild poly with the new vertex.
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
		public Polygon2D Polygon2D
		{
			get { return PolygonShape; }
		}

		[Browsable(false)]
		public AdvanceMath.Vector2D[] TransformedVertices
		{
			// Holds world-space vertices only after EditorUpdate has run; otherwise it holds the
			// copy made by the PolygonShape setter.
			get { return poly; }
		}

		public void UpdatePoly()
		{
			edited = true;
		}

		[Browsable(false)]
		public bool AffectsMapPoly
		{
			get { return false; }
		}

		[Browsable(false)]
		public bool SubstractedFromMapPolygon
		{
			get { return false; }
		}

		[Browsable(false)]
		public bool IsVisibleInMapIfPlayerNotInSameRoom
		{
			get { return false; }
		}

		public void DebugRender(ColorF color)
		{
			Polygon2D.DebugRender(poly, ZPosition, color, color);
		}

		[Browsable(false)]
		public PolygonEntityData PolygonEntityExtraData { get; private set; }

		[Browsable(false)]
		public bool IsXPosFlipped
		{
			get
			{
				return true;
			}
		}

		public void OnFlipXScale()
		{
			PolygonShape.FlipAroundX();
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

			// Bounds start from the reset state and are then grown over every vertex currently in
			// poly.
			bounds = new Bounds();
			bounds.SetComponentsToMinimumValues();
			PolygonMath.ExpandBounds(bounds, poly);

			// The entity removes itself right after initialization.
			Remove();
		}

		Bounds bounds;
	}

}
#endregion
