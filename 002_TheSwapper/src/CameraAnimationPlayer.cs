/*
 * Drives the shared morphable camera along a skeleton animation while triggered. OnTriggerTrue
 * looks up the animation by key, builds timelines for X, Y, Z and angle, and reads the fade rate
 * and weight limits. Update then moves an interpolation value toward 1 while active or toward 0
 * afterwards. It advances the timelines by real time and writes position, angle and a weight into
 * the camera's morph target. A finishing timeline, or OnTriggerFalse, deactivates the player, and
 * in the editor Update does nothing.
 */
using TE;
using TE.Graphics;
using AdvanceMath;
using TE.Scripting;
using TE.Geometrics;
namespace TheSwapper
{
	/// <summary>
	/// An editable skeleton animation that animates the camera.
	/// </summary>
	[Editable("CameraAnimationPlayer", Group = "Game:Camera", EditorImageName = "cameraz_editoricon")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[EditorIcon("cameraz_editoricon")]
	public class CameraAnimationPlayer : LogicEntity, IInitializable, ITriggable
	{
		[Editable("AnimationKey")]
		public DynamicValue AnimationKey { get; set; }

		[Editable("FadeInTime")]
		public DynamicValue FadeInTime { get; set; }

		[Editable("FadeOutTime")]
		public DynamicValue FadeOutTime { get; set; }

		[Editable("StartAutoFadeOutTime")]
		/// <summary>
		/// Used to start a animation fade out when reaching a certain position in the animation.
		/// </summary>
		public DynamicValue StartAutoFadeOutTimePositionInAnimation { get; set; }

		[Editable("MaxInterpolation")]
		/// <summary>
		/// The interpolation value can be between 0 (don't animate at all) and 1 (maximum animation). Set this to something like 0.5 to avoid fully transitioning, creating nice effect.
		/// </summary>
		public DynamicValue MaxInterpolation { get; set; }


		/// <summary>
		/// The length of this animation.
		/// </summary>
		/// <value>
		/// The length.
		/// </value>
		public float AnimationLength
		{
			get
			{
				// Returns 0 when the key resolves to no animation.
				SkeletonAnimation anim = AnimationManager.GetSkeletonAnimation((string)AnimationKey, true);
				if (anim != null)
				{
					return anim.Length;
				}
				else
				{
					return 0;
				}
			}
		}

		GameControllerSingleplayer gameController;

		public CameraAnimationPlayer()
		{
			if (Globals.inEditor)
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		bool active = false;

		float prevInterpolation;
		float interpolation;
		CameraAnimation animation;
		float fadeTime;
		float maxInterpolation;
		float startAutoFadeOutTime;

		Timeline XTimeline;
		Timeline YTimeline;
		Timeline ZTimeline;
		Timeline AngleTimeline;

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (Globals.inEditor)
				return;

			prevInterpolation = interpolation;

			// fadeTime holds the reciprocal of the configured seconds, so FadeInTime 2 gives 0.5
			// and a missing value gives 0.
			interpolation = Matf.AdjustTowardsValue(interpolation, active ? 1 : 0, realDeltaTime, fadeTime);
			

			// The small threshold and the null check skip all work once the effect has faded or
			// when the lookup failed.
			if (interpolation > 0.001f && animation != null)
			{
				XTimeline.AdvanceAnimation(realDeltaTime);
				YTimeline.AdvanceAnimation(realDeltaTime);
				ZTimeline.AdvanceAnimation(realDeltaTime);
				AngleTimeline.AdvanceAnimation(realDeltaTime);

				var finalInterpolation = 0f;

				// Past the auto fade-out position, the weight is driven by the X timeline's frame:
				// it is 1 minus the frame's normalized position between that start and the
				// animation length, then smoothed. The fade value is ignored there.
				if(startAutoFadeOutTime > 0 && XTimeline.CurrentFrame > startAutoFadeOutTime)
				{
					finalInterpolation = Matf.CosineSmooth(1 - Matf.MinMaxNormalize(XTimeline.CurrentFrame, startAutoFadeOutTime, animation.Length));
				}
				else
				{
					finalInterpolation = Matf.CosineSmooth(interpolation);
				}

				Globals.morphableCamera.MorphTargetPosition = new Vector3D(
					XTimeline.CurrentValue,
					YTimeline.CurrentValue,
					ZTimeline.CurrentValue);

				Globals.morphableCamera.MorphTargetAngle = AngleTimeline.CurrentValue;
				// maxInterpolation scales the smoothed weight, so 1 allows full weight and 0.5 at
				// most half.
				Globals.morphableCamera.MorphTargetInterpolation = finalInterpolation * maxInterpolation;
			}
			else
			{
				// Writing 0 only when the previous frame had a nonzero value clears the weight
				// once, instead of on every idle frame.
				if (prevInterpolation > 0)
					Globals.morphableCamera.MorphTargetInterpolation = 0;
			}
		}
		

		private void AnimFinished()
		{
			active = false;
			// Zeroing interpolation as well as active ends the effect at once instead of fading it
			// out.
			interpolation = 0;
		}
		
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// Any other controller type leaves gameController unset.
			if (gameControllerThatInitializes is GameControllerSingleplayer)
				gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
		}

		[Editable("TriggableGroupName")]
		public string TriggableGroupName
		{ get; set; }

		public void OnTriggerTrue()
		{
			SkeletonAnimation anim = AnimationManager.GetSkeletonAnimation((string)AnimationKey, true);
			if (anim != null)
			{
				// Each trigger builds new timelines for a new CameraAnimation, discarding the
				// previous ones.
				animation = new CameraAnimation(anim);
				animation.Speed = 1;
				XTimeline = new Timeline();
				XTimeline.SetAnimation(animation.X);
				// Each of the four timelines registers AnimFinished, so whichever finishes first
				// ends playback.
				XTimeline.AddAnimationFinishedAction(AnimFinished);
				XTimeline.FadeWeight = 1;
				XTimeline.SlowDownOnEnd(1);
				YTimeline = new Timeline();
				YTimeline.SetAnimation(animation.Y);
				YTimeline.AddAnimationFinishedAction(AnimFinished);
				YTimeline.FadeWeight = 1;
				YTimeline.SlowDownOnEnd(1);
				ZTimeline = new Timeline();
				ZTimeline.SetAnimation(animation.Z);
				ZTimeline.AddAnimationFinishedAction(AnimFinished);
				ZTimeline.FadeWeight = 1;
				ZTimeline.SlowDownOnEnd(1);
				AngleTimeline = new Timeline();
				AngleTimeline.SetAnimation(animation.ZAngle);
				AngleTimeline.AddAnimationFinishedAction(AnimFinished);
				AngleTimeline.FadeWeight = 1;
				AngleTimeline.SlowDownOnEnd(1);

				active = true;
				// Missing values fall back to a fade rate of 0, an auto fade-out position of 0
				// (which disables that check in Update) and a full weight of 1.
				fadeTime = FadeInTime.HasContent ? 1.0f / FadeInTime.GetValue<float>() : 0;
				startAutoFadeOutTime = StartAutoFadeOutTimePositionInAnimation.HasContent ? StartAutoFadeOutTimePositionInAnimation.GetValue<float>() : 0;
				maxInterpolation = MaxInterpolation.HasContent ? MaxInterpolation.GetValue<float>() : 1f;
			}
			else
			{
				Log.Write("Could not find animation with key '" + (string)AnimationKey + "' on CameraAnimationPlayer.", DebugLevel.ERROR);
				// Clearing animation makes Update skip the timelines from any earlier trigger.
				animation = null;
			}
		}

		public void OnTriggerFalse()
		{
			active = false;
			// Only the fade rate changes here. The timelines keep advancing in Update while
			// interpolation stays above the threshold.
			fadeTime = FadeOutTime.HasContent ? 1.0f / FadeOutTime.GetValue<float>() : 0;
		}

		/// <summary>
		/// The overloads that take a message do nothing.
		/// </summary>
		public void OnTriggerTrue(TriggerMessage msg){}
		public void OnTriggerFalse(TriggerMessage msg){}
	}
}
