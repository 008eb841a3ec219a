/*
 * Slows or speeds the game near a point by adding a ValueSource to the game controller's GameSpeed
 * while enabled. Each frame the source is set by the player's 2D distance: TargetSpeed inside
 * InnerRadius, 1 beyond OuterRadius, and a linear blend between them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using TE;

namespace TheSwapper
{
    [Editable("TimeSpeedModifier", EditorImageName = "action_editoricon", Group = "Game")]
    [EditorIcon("action_editoricon")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class TimeSpeedModifier : LogicEntity, IInitializable
    {
        public enum TimeSpeedModifierChannel{ Channel2 = 2 , Channel3 = 3, Channel4 = 4, Channel5 = 5, Channel6 = 6 }

        #region Private Fields

        private GameControllerBaseImpl gameController;
        private bool added;
        readonly ValueSource valueSource = new ValueSource();

        #endregion
        #region Constructor
        public TimeSpeedModifier()
        {
            if (TE.Globals.inEditor)
                EditorCustomBehaviour = new EditorCustomBehaviour {CantBeScaled=true};
        }

        #endregion
        #region Public Properties

        [Editable("TargetSpeed")]
        public float TargetSpeed { get; set; }
        [Editable("InnerRadius")]
        public float InnerRadius { get; set; }
        [Editable("OuterRadius")]
        public float OuterRadius { get; set; }
        
        [Editable("Channel", IsNotSerialized = true)]
        [Browsable(false)]
        public TimeSpeedModifierChannel Channel { get; set; }

        #endregion

        #region Overrides
        
        /// <summary>
        /// Worked example: with InnerRadius 100, OuterRadius 300 and TargetSpeed 0.2, a player 200
        /// away gives pos 0.5 and a value of 0.6. Distances under 100 clamp to 0.2.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (gameController == null || gameController.playerCharacter == null || !Enabled || IsRemoved) return;

            var playerPos = gameController.playerCharacter.Position;
            var dist = (Position-playerPos).ToVector2D().Magnitude;
            float range = OuterRadius - InnerRadius;
            float pos = (dist - InnerRadius)/range;
            pos = Matf.ClampToZeroOneRange(pos);
            valueSource.SetValue(Matf.LinearInterpolate(TargetSpeed, 1, pos));
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            // Registration happens before the base value changes. Before Init there is no
            // controller, so nothing is registered and Init repeats the call.
            set
            {
                SetActive(value);
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Unregisters the source so the game speed no longer uses this modifier.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            SetActive(false);
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// The added flag keeps the source from being added or removed twice. Both branches do
        /// nothing until Init has set gameController.
        /// </summary>
        void SetActive(bool isActive)
        {
            if (isActive)
            {
                if (!added && gameController != null)
                {
                    gameController.GameSpeed.AddSource(valueSource);
                    added = true;
                }
            }
            else if (added && gameController != null)
            {
                gameController.GameSpeed.RemoveSource(valueSource);
                added = false;
            }
        }

        /// <summary>
        /// Stores the controller, then registers the source if the modifier is already enabled.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerBaseImpl) gameControllerThatInitializes;
            SetActive(Enabled);
        }

        #endregion
    }
}
