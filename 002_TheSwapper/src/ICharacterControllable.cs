/*
 * Sets out, on top of IScriptableCharacter, the contract a controllable character meets, so game
 * code can drive players, NPCs and clones through one type. It covers placement (Position, its X
 * and Y parts, teleporting, body angle), facing and aiming, and the swapper device it holds and
 * fires. It also covers swapping places with another character, entering and leaving a tractor
 * beam, area damage, several ways to die, and removal. Update takes both a scaled and a real time
 * step, the same pair the entity Update methods in this code receive.
 */
using AdvanceMath;
using TE;
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature="renaming", ApplyToMembers=true)]
    public interface ICharacterControllable : IScriptableCharacter
    {
        Entity AsEntity();

        void OnSave();

        bool IsNpc { get; set; }

        bool IsAlive { get; }

        bool TransferMomentumToRagdollFeet { get; set; }

        bool IsDisappearing { get; }

        bool IsSafelyOnGround { get; }

        bool IsClone { get; set; }

        bool HasHeadLight { get; set; }

        bool IsCameraControllable { get; set; }

        float TimeSinceLastJump { get; set; }

        bool CanUseSwapperDevice { get; set; }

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

        FacingDirection FacingDirection { get; set; }

        int Face { get; set; }

        CharacterMovementState MovementState { get; set; }

        float ArmLeftDownAngle { get; }

        ICharacterHead Head { get; }

        SwapperDevice Item { get; set; }

        /// <summary>
        /// areaType is one of the ObstacleAreaPolygonType values: Radiation, Vacuum, Electrity or
        /// Default.
        /// </summary>
        void TakeAreaDamage(ObstacleAreaPolygonType areaType, float damageAmount);

        float RadiationDamage { get; set; }

        float TimeInVacuum { get; set; }

        bool IsFlippedAroundXAxis { get; }

        void FlipAroundXAxis();

        void OnShootSwapperDevice(Vector2D muzzlePos, float angle);

        void SwapPositionWithCharacter(ICharacterControllable toSwapPositionsWith);

        void PickItem(SwapperDevice item);

        void ApplyImpulse(Vector2D impulse);

        bool CollidesWith(IBoundingShape shape);

        bool CollidesWithPrecise(IBoundingShape shape);

        void Update(float deltaTime, float realDeltaTime);

        /// <summary>
        /// Dying has several forms; DieOfImpact comes with or without an impact force vector.
        /// </summary>
        void Die();
        void DieOfImpact();
        void DieOfImpact(Vector2D impactForce);
        void DieOfOxygenDepletion();
        void DieOfRadiation();
        void DieCasually();

        void SetDamageEffect(LethalAreaPolygon.DamageTypeEnum damageType);

        void FadeOutAndRemove();
        void Remove();

        void SetScriptedMovementFadeOutAndRemove();

        bool IsNotCollidedBySwapperShots { get; set; }
    }
}
