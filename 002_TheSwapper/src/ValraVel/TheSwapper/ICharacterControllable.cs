using AdvanceMath;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Mathematics;
using ValraVel.TrueEngine.Scripting;

namespace ValraVel.TheSwapper
{
	/// <summary>
	/// Contract for characters the player or scripts can drive.
	/// </summary>
	public interface ICharacterControllable : IScriptableCharacter
	{
		Entity AsEntity();

		void OnSave();

		bool IsNpc { get; set; }

		/// <summary>
		/// TeslaSuitCollectible uses this: a dead primary player cannot pick it up.
		/// </summary>
		bool IsAlive { get; }

		bool TransferMomentumToRagdollFeet { get; set; }

		bool IsDisappearing { get; }

		bool IsSafelyOnGround { get; }

		bool IsClone { get; set; }

		bool HasHeadLight { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CharacterBase"/> is camera controllable.
		/// If set to false the camera does not follow this character automatically.
		/// </summary>
		/// <value><c>true</c> if is camera controllable; otherwise, <c>false</c>.</value>
		bool IsCameraControllable { get; set; }

		bool CanUseSwapperDevice { get; set; }

		float TimeSinceLastJump { get; set; }

		void TeleportToPosition(Vector3D position);

		void OnEnteredTractorBeam();

		void OnExitedTractorBeam();

		bool IsInTractorBeam { get; }

		Vector3D Position { get; set; }

		float XPosition { get; set; }

		float YPosition { get; set; }

		Vector2D BodyPosition { get; }

		float MovementPhysicsBodyDegreeAngle { get; set; }

		Vector2D NonrotatedVelocity { get; }

		Vector2D ArmStartPos { get; }

		Vector3D HeadPosition { get; }

		Vector3D HeadPositionPrev { get; }

		float HeadAngle { get; }

		float AimAngle { get; }

		ValraVel.TrueEngine.FacingDirection FacingDirection { get; set; }

		int Face { get; set; }

		MovementState MovementState { get; set; }

		float ArmLeftDownAngle { get; }

		Head Head { get; }

		SwapperDevice Item { get; set; }

		void TakeAreaDamage(AreaType areaType, float damageAmount);

		float RadiationDamage { get; set; }
		float TimeInVacuum { get; set; }

		bool IsFlippedAroundXAxis { get; }

		void FlipAroundXAxis();

		void OnShootSwapperDevice(Vector2D muzzlePos, float angle);

		void SwapPositionWithCharacter(ICharacterControllable toSwapPositionsWith);

		void PickItem(SwapperDevice item);

		void ApplyImpulse(Vector2D impulse);

		/// <summary>
		/// Coarse test against the shape; TeslaSuitCollectible uses this one for pickup.
		/// </summary>
		bool CollidesWith(IBoundingShape shape);

		/// <summary>
		/// Checks for shapes that are more precise than the one in BoundingShape.
		/// </summary>
		bool CollidesWithPrecise(IBoundingShape shape);

		void Update(float deltaTime, float realDeltaTime);
		void Die();
		void DieOfImpact();
		/// <summary>
		/// Overload carrying the impact force, alongside the one without it.
		/// </summary>
		void DieOfImpact(Vector2D impactForce);
		void DieOfOxygenDepletion();
		void DieOfRadiation();
		void DieCasually();

		void SetDamageEffect(Enemy.DamageType damageType);
		void FadeOutAndRemove();

		void Remove();
	}
}
