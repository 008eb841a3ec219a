/*
 * Editor entity that, on Init, spawns AsteroidCount floating asteroids from its own 2D position.
 * It passes every editable range on to each asteroid and picks each X velocity uniformly between
 * XVelocityMin and XVelocityMax. The properties only feed Init, so changing them later does not
 * affect asteroids already spawned. A count of zero or less spawns nothing.
 */
using System;
using TE;
using AdvanceMath;

namespace TheSwapper.Static.Rocks
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditorIconAttribute("action_editoricon")]
    [EditableAttribute("AsteroidFieldX", Group = "Static:Rocks")]
    public class AsteroidFieldX : Entity, IInitializable
    {

        #region Properties

        [EditableAttribute("AsteroidCount")]
        public int AsteroidCount
        {
            get;
            set;
        }
        [EditableAttribute("RotationSpeedMin")]
        public float RotationSpeedMin
        {
            get;
            set;
        }
        [EditableAttribute("RotationSpeedMax")]
        public float RotationSpeedMax
        {
            get;
            set;
        }
        [EditableAttribute("ScaleMin")]
        public float ScaleMin
        {
            get;
            set;
        }
        [EditableAttribute("ScaleMax")]
        public float ScaleMax
        {
            get;
            set;
        }
        [EditableAttribute("WarpX")]
        public float WarpX
        {
            get;
            set;
        }
        [EditableAttribute("SpawnYRandomness")]
        public float SpawnYRandomness
        {
            get;
            set;
        }
        [EditableAttribute("InitialZ")]
        public float InitialZ
        {
            get;
            set;
        }

        [EditableAttribute("ZRandomness")]
        public float ZRandomness
        {
            get;
            set;
        }

        [EditableAttribute("XVelocityMin")]
        public float XVelocityMin
        {
            get;
            set;
        }

        [EditableAttribute("XVelocityMax")]
        public float XVelocityMax
        {
            get;
            set;
        }

        [EditableAttribute("AsteroidCollisionIsLethal")]
        public bool AsteroidCollisionIsLethal
        {
            get;
            set;
        }

        /// <summary>
        /// The controller is cast to GameControllerSingleplayer, so Init throws
        /// InvalidCastException under any other controller type.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            Vector2D pos = Position.ToVector2D();
            // Each pass draws a fresh random velocity, so with min 50 and max 150 every asteroid
            // gets its own speed in that range.
            for (int i = 0; i < AsteroidCount; i++)
            {
                // The created asteroids are not stored here; this entity only launches them.
                new AsteroidFloating(RotationSpeedMin, RotationSpeedMax, ScaleMin, ScaleMax, WarpX, pos, 
                    SpawnYRandomness, InitialZ, ZRandomness, Matf.Random.Float(XVelocityMin, XVelocityMax),
                    (GameControllerSingleplayer)gameControllerThatInitializes)
                    {
                        CollisionIsLethal = AsteroidCollisionIsLethal
                    };
            }
        }
        #endregion
    }
}
