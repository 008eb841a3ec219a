// Engine stand-in (not the real engine): Physics. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public interface IPhysicsBody { }
    public enum PhysicsCollisionGroup { }
    public class PhysicsManager { }
    public class PhysicalizedTextured : Entity { }
    public class Physicalized : Entity { }
    public interface IRevoluteJoint { }
    public interface IPrismaticJoint { }
    public class PhysicsMaterial { }
    public enum CollisionGroups { }
    public enum PhysicsBodyType { }
    public class PhysicsCharacterManager { }
    public delegate void PhysicsSubUpdateDelegate(float deltaTime);
    public interface IPhysicsWorld { }
    public interface IWeldJoint { }
    public delegate void PhysicsBeginContactDelegate(Vector2D collisionPoint, float velocity, Vector2D normal, Vector2D velA, Vector2D velB, IPhysicsBody bodyA, IPhysicsBody bodyB);
    public delegate void PhysicsEndContactDelegate(IPhysicsBody a, IPhysicsBody b);
    public delegate void PhysicsPostSolveDelegate(IPhysicsBody a, IPhysicsBody b, float contactImpulse);
}
