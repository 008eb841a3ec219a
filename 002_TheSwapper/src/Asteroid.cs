/*
 * Defines an editor-placeable physics asteroid with the rock texture. The constructor picks a
 * random angle and copies it to the physics body so both agree, makes it cast shadows and moves it
 * 10 units down in Z.
 */
using System;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditableAttribute("Asteroid", Info = "A Physicalized asteroid.",
        EditorImageName = "rock", Group = "Physicalized")]
    public class Asteroid : PhysicalizedTextured
    {
        public Asteroid()
            : base(GraphicsManager.GetShaderTexture("rock"), new Vector3D(), 43f, 0.5f, PhysicsCollisionGroup.Physicalized, true)
        {
            IsShadowCaster = true;
            this.ZAngle = Matf.Random.DegreeAngle();
            PhysicsBody.Angle = this.ZAngle;
            this.ZPosition -= 10f;
        }
    }
}
