/*
 * Places a skeleton-animated entity in a level and plays its animations from editable triggers.
 * SkeletonKey loads the skeleton, and Update moves it to the entity's position and angle each
 * frame. Init picks the triggers that play at room start and creates a helper for each trigger
 * that has a TriggableGroup. Later playback comes from progress-key changes or from a group name,
 * and both paths end in the private TriggerAnimation, which may gate playback on a compiled
 * script.
 */
using System.Collections.Generic;
using System.Reflection;
using TE;
using System;
using System.ComponentModel;

namespace TheSwapper
{
	[Editable("AnimatedSkeletonEntity", Group = "Dynamic")]
	[Obfuscation(Feature = "properties renaming")]
	public class AnimatedSkeletonEntity : Entity, IInitializable, IProgressChangeListener, ITransformationAttachable, IBoneProvider, ICloneable
	{
		#region Fields
		private Skeleton skeleton;

		/// <summary>
		/// Changed only after a skeleton file loads, so it names the skeleton actually in use.
		/// </summary>
		private string skeletonKey = "";
		public List<AnimatedSkeletonTriggableHelper> triggableHelpers;

		public FacingDirection face = FacingDirection.FacingRight;

		#endregion

		#region Constructor

		public AnimatedSkeletonEntity()
		{
			// Outside the editor AnimationTriggers is not created here. Init, TriggerAnimation and
			// OnProgressChanged enumerate it without a null check, so it must be assigned before
			// they run.
			if (Globals.inEditor) {
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.NeedsSnappingToGrid = true;
				AnimationTriggers = new TrueEngineSerializableEditableCollection();
			}
			isUpdatedAlways = true;
		}
		#endregion

		#region Public Properties

		[Editable("SkeletonKey")]
		public string SkeletonKey
		{
			get { return skeletonKey; }
			set {
				// A key such as "door" becomes PathSkeletons + "door" + the skeleton extension. A
				// key with no matching file leaves both the skeleton and the key untouched.
				string skeletonFilepath = FileHandling.PathSkeletons + value + FileHandling.FileExtensionSkeleton;
				if (System.IO.File.Exists(skeletonFilepath)) {
					if (skeleton != null) {
						skeleton.Remove();
					}

					// The old skeleton is already removed at this point, so a failed load leaves
					// the entity with no skeleton but with its previous key.
					skeleton = Skeleton.LoadSkeleton(skeletonFilepath);

					if (skeleton != null) {
						skeletonKey = value;
						skeleton.FacingDirection = face;
					}
				}
			}
		}

		[Editable("Face", DefaultValue = FacingDirection.FacingRight)]
		public FacingDirection Face {
			get { return face; }
			set {
				face = value;
				if(skeleton != null)
					skeleton.FacingDirection = value;
			}
		}

		[Editor(typeof(TrueEngineSerializableEditableCollectionEditor<AnimatedSkeletonEntityAnimationTrigger>), typeof(System.Drawing.Design.UITypeEditor))]
		[Editable("AnimationTriggers")]
		public TrueEngineSerializableEditableCollection AnimationTriggers { get; set; }
		#endregion

		#region Public Methods
		public override void Update(float deltaTime, float realDeltaTime)
		{
			UpdateSkeleton(deltaTime);
		}

		public void TriggerAnimation(string triggableGroup)
		{
			foreach (AnimatedSkeletonEntityAnimationTrigger trigger in AnimationTriggers) {
				if (string.Equals(triggableGroup, trigger.TriggableGroup)) {
					TriggerAnimation(trigger, false, 0);
				}
			}
		}

		public override string ToString()
		{
			return base.ToString() + " - " + skeletonKey;
		}

		public override void Remove()
		{
			if (skeleton != null)
				skeleton.Remove();

			if (triggableHelpers != null) {
				foreach (AnimatedSkeletonTriggableHelper triggableHelper in triggableHelpers) {
					triggableHelper.Remove();
				}
			}

			base.Remove();
		}
		#endregion

		#region Private Methods
		void UpdateSkeleton(float deltatime)
		{
			// Copies the position and the negated angle before advancing, so the animations are
			// posed where the entity is this frame.
			if (skeleton != null) {
				skeleton.basePosition = Position;
				skeleton.degreeBaseAngle = -ZAngle;
				skeleton.UpdateAnimations(deltatime);
			}
		}

		private void TriggerAnimation(AnimatedSkeletonEntityAnimationTrigger trigger, bool instantly, int instantlyFrame)
		{
			if (skeleton != null) {
				// Compiles the trigger's script once and caches it on the trigger, and later calls
				// reuse it.
				if (trigger.compiledScript == null && !string.IsNullOrEmpty(trigger.CustomLogicScriptSourceCode)) {
					trigger.compiledScript = ScriptInstance.TryCreateScript(trigger.CustomLogicScriptSourceCode);
				}

				// With no script, or one that failed to compile, the animation plays
				// unconditionally; otherwise the script's boolean result decides.
				if (trigger.compiledScript == null || (bool)trigger.compiledScript.Execute(typeof(bool))) {

					SkeletonAnimation anim = AnimationManager.GetSkeletonAnimation(trigger.AnimationKey, true);

					if (anim != null) {

						skeleton.Interpolation = trigger.Interpolation;

						float fadeIn = instantly ? 0 : trigger.AnimationFadeInTime;

						// When the trigger has an end progress key and a pause, the callback
						// records the key once the animation completes, and Init later reads it to
						// restore the finished pose.
						if (!string.IsNullOrEmpty(trigger.AnimationEndedProgressKey) && trigger.PauseAfterCompleted) {
							skeleton.AddAnim(anim, fadeIn, fadeIn, instantlyFrame, () => {ProfileManager.CurrentProfile.AddGeneralProgressKey(trigger.AnimationEndedProgressKey); });
						} else {
							skeleton.AddAnim(anim, fadeIn, instantlyFrame);
						}

						if (trigger.PauseAfterCompleted) {
							skeleton.MakeLatestAddedAnimationSlowdownInEnd(trigger.PauseSlowdownStartPosPercentageOfAnimationLength);
						}
					}
				}
			}
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			foreach (AnimatedSkeletonEntityAnimationTrigger trigger in AnimationTriggers) {
				// An end key that is already recorded means the animation finished earlier. It is
				// jumped to two frames before its end with the slowdown at the very end, which
				// holds the final pose instead of replaying it.
				if (!string.IsNullOrEmpty(trigger.AnimationEndedProgressKey) && ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(trigger.AnimationEndedProgressKey)) {

					if (skeleton != null) {
						SkeletonAnimation anim = AnimationManager.GetSkeletonAnimation(trigger.AnimationKey, true);
						if (anim != null) {
							skeleton.AddAnim(anim, 0, (int)anim.Length - 2);
							skeleton.MakeLatestAddedAnimationSlowdownInEnd(1);
						}
					}
				} else if (trigger.StartAlwaysPlayingOnRoomStart || (trigger.UseOnRoomStartIfProgressKeyExists && ProfileManager.CurrentProfile.IsProgressKeyAvailable(trigger.ProgressKey))) {
					// Otherwise room start plays the trigger instantly at FrameOnRoomStart, if it
					// always plays or if its progress key already exists.
					TriggerAnimation(trigger, true, trigger.FrameOnRoomStart);
				}

				if (!string.IsNullOrEmpty(trigger.TriggableGroup)) {
					if (triggableHelpers == null)
						triggableHelpers = new List<AnimatedSkeletonTriggableHelper>();

					// One helper is created per trigger with a group, each given this entity and
					// the group name; Remove removes them all.
					AnimatedSkeletonTriggableHelper helper = new AnimatedSkeletonTriggableHelper(this, trigger.TriggableGroup);

					triggableHelpers.Add(helper);
				}
			}
		}

		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			// Only keys that exist after the change play triggers, and each matching trigger fades
			// in from frame 0.
			if (changeEvent.Existed) {
				foreach (AnimatedSkeletonEntityAnimationTrigger trigger in AnimationTriggers) {
					if (string.Equals(changeEvent.Key, trigger.ProgressKey)) {
						TriggerAnimation(trigger, false, 0);
					}
				}
			}
		}

		TransformationAttachmentHandler attachmentHandler;
		public TransformationAttachmentHandler GetAttachmentHandler()
		{
			if (attachmentHandler == null) {
				attachmentHandler = new TransformationAttachmentHandler(this);
			}

			return attachmentHandler;
		}

		public Bone GetBoneByName(string name)
		{
			if (skeleton != null) {
				return skeleton.GetBone(name);
			}

			return null;
		}

		public object Clone()
		{
			// Replaces the copy's AnimationTriggers with a deep copy of this entity's collection.
			AnimatedSkeletonEntity newEntity = (AnimatedSkeletonEntity)GetCopy();

			newEntity.AnimationTriggers = AnimationTriggers.GetDeepCopy();

			return newEntity;
		}
		#endregion
	}
}
