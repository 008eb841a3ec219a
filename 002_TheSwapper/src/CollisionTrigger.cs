/*
 * Fires linked triggerables when the single-player character overlaps this entity's bounding
 * shape. Init stores the single-player controller and removes the trigger at once if its progress
 * key is already recorded in the current profile, so a spent trigger does not fire again for that
 * profile. Each Update then tests for overlap. On a qualifying contact it records the progress
 * key, calls OnTriggerTrue on every normal triggerable and OnTriggerFalse on every inverted one,
 * passing a message when one is set, and by default removes itself. Entities reach the two lists
 * through the ITrigger add methods.
 */
using System.Collections.Generic;
using TE;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [TE.Editable("CollisionTrigger", EditorImageName = "action_editoricon", Group = "Dynamic:Triggers")]
    [TE.EditorIconAttribute("action_editoricon")]
    public class CollisionTrigger : LogicEntity, IInitializable, ITrigger
    {
        /// <summary>
        /// Set on a firing frame and cleared on any frame without overlap. Together with
        /// PlayerNeedsToNotCollideBetweenTrigging, it makes a player who stands inside fire the
        /// trigger once, until they leave and re-enter.
        /// </summary>
        private bool collidedLastFrame;
        private GameControllerSingleplayer gameController;
        /// <summary>
        /// Counts Updates only while DestroyAfterFirstFrame is on outside the editor.
        /// </summary>
        int frames;

        readonly List<ITriggable> triggables = new List<ITriggable>();
        /// <summary>
        /// A collection of inverted triggers. This is a completely independent with ITriggers needed for the trigger to be 
        /// executed.
        /// </summary>
        readonly List<ITriggable> triggablesInverted = new List<ITriggable>();

        /// <summary>
        /// When its messageType is NoMessageOnTrigger, the parameterless OnTriggerTrue is called;
        /// otherwise this message is passed to each normal triggerable.
        /// </summary>
        protected TriggerMessage msgToUseOnTrigger = TriggerMessage.None;

        /// <summary>
        /// A trigger message to use when triggering the inverted triggerables.
        /// </summary>
        protected TriggerMessage msgToUseOnTriggerInverted = TriggerMessage.None;

        public CollisionTrigger()
        {
            // An empty progress key means nothing is read from or written to the profile.
            ProgressKey = "";
            RemoveAfterTrigging = true;
            PlayerNeedsToNotCollideBetweenTrigging = true;
        }

        [Editable("ProgressKey")]
        public string ProgressKey { get; set; }

        [Editable("RemoveAfterTrigging")] 
        public bool RemoveAfterTrigging { get; set; }

        [Editable("DestroyAfterFirstFrame")] 
        public bool DestroyAfterFirstFrame { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (DestroyAfterFirstFrame && !Globals.inEditor)
            {
                // With the limit of 3, the first three Updates still check for collision. The
                // fourth raises frames to 4, removes the trigger and returns before any overlap
                // test.
                frames++;

                if (frames > 3)
                {
                    this.Remove();
                    return;
                }
            }

            // Before Init, or under a controller that is not single-player, gameController stays
            // null and the trigger never fires.
            if (gameController != null && gameController.playerCharacter != null &&
                gameController.playerCharacter.CollidesWith(BoundingShape))
            {
                // Fires on a fresh contact, or on every overlapping frame when the
                // no-collide-between requirement is turned off.
                if (!collidedLastFrame || !PlayerNeedsToNotCollideBetweenTrigging)
                {
                    collidedLastFrame = true;

                    if (ProgressKey != "")
                    {
                        ProfileManager.CurrentProfile.AddTriggerProgressKey(ProgressKey);
                    }

                    // The normal list is served before the inverted list, both in the order their
                    // entities were added.
                    int numTriggables = triggables.Count;
                    for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
                    {
                        ITriggable triggable =
                            triggables[triggablesIndex];

                        if (msgToUseOnTrigger.messageType == TriggerMessageType.NoMessageOnTrigger)
                        {
                            triggable.OnTriggerTrue();
                        }
                        else
                        {
                            triggable.OnTriggerTrue(msgToUseOnTrigger);
                        }
                    }

                    numTriggables = triggablesInverted.Count;

                    for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
                    {
                        ITriggable triggable =
                            triggablesInverted[triggablesIndex];

                        // The inverted list has its own message, chosen by the same
                        // NoMessageOnTrigger rule.
                        if (msgToUseOnTriggerInverted.messageType == TriggerMessageType.NoMessageOnTrigger)
                        {
                            triggable.OnTriggerFalse();
                        }
                        else
                        {
                            triggable.OnTriggerFalse(msgToUseOnTriggerInverted);
                        }
                    }

                    // Removal happens after all triggerables have been called, so every one sees
                    // the firing.
                    if (RemoveAfterTrigging)
                    {
                        Remove();
                    }
                }
            }
            else
            {
                // Any frame without overlap re-arms the trigger for its next contact.
                collidedLastFrame = false;
            }
        }

        /// <summary>
        /// Not marked Editable, so only code, such as a subclass, can change it from the
        /// constructor's true.
        /// </summary>
        protected bool PlayerNeedsToNotCollideBetweenTrigging { get; set; }

        #region IInitializable Members

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // Only a single-player controller is kept; any other controller leaves gameController
            // null.
            if (gameControllerThatInitializes as GameControllerSingleplayer != null)
            {
                gameController = (GameControllerSingleplayer)gameControllerThatInitializes;

                if (ProgressKey != "")
                {
                    // An already recorded key removes the trigger before its first Update can fire
                    // it.
                    if (ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(ProgressKey))
                    {
                        Remove();
                    }
                }
            }
        }

        #endregion

        #region ITrigger Members

        [Editable("TriggerGroupName")]
        public string TriggerGroupName { get; set; }

        [Editable("InvertedTriggerGroupName")]
        public string InvertedTriggerGroupName { get; set; }

        ///<summary>
        ///Adds an Entity to the Trigger's messaging System
        ///</summary>
        ///<param name="entity">The Entity to add.</param>
        public void AddEntityToTrigger(ITriggable entity)
        {
            // Duplicates are not filtered, so an entity added twice is called twice per firing.
            triggables.Add(entity);
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
            triggablesInverted.Add(entity);
        }

        public void InitTrigger()
        {
        }

        #endregion
    }
}
