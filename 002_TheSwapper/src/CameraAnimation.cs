/*
 * Exposes a skeleton animation's tracks for driving a camera: X and Y map to the offset tracks,
 * ZAngle to the angle track, and Z to an extra track registered under the name "z". The default
 * constructor registers the fresh zTrack under "z". The other constructor takes the "z" track, the
 * two offset tracks, the angle track and the length from an existing animation, so the camera
 * plays whatever that animation holds.
 */
using AdvanceMath;
using TE;
using TE.Backgrounds;

namespace TheSwapper
{
    public class CameraAnimation : SkeletonAnimation
    {
        private readonly AnimationTrack
          zTrack = new AnimationTrack();

        private const string STR_TRACK_NAME_Z = "z";

        public CameraAnimation()
        {
            AddTrack(STR_TRACK_NAME_Z, zTrack);
        }

        public CameraAnimation(SkeletonAnimation animation)
        {
            // The readonly field may be reassigned here because this is a constructor, replacing
            // the track made by the field initializer with the source animation's "z" track.
            this.zTrack =
                animation.GetAnimationTrackByName(STR_TRACK_NAME_Z);

            AddTrack(STR_TRACK_NAME_Z, zTrack);

            xOffsetTrack = animation.xOffsetTrack;
            yOffsetTrack = animation.yOffsetTrack;
            angleTrack = animation.angleTrack;

            Length = animation.Length;
        }

        public AnimationTrack X
        {
            get
            {
                return xOffsetTrack;
            }
        }

        public AnimationTrack Y
        {
            get
            {
                return yOffsetTrack;
            }
        }

        public AnimationTrack Z
        {
            get
            {
                // Unlike the other properties, Z reads the track back by name on each call instead
                // of returning the zTrack field.
                return GetAnimationTrackByName(STR_TRACK_NAME_Z);
            }
        }

        public AnimationTrack ZAngle
        {
            get
            {
                return angleTrack;
            }
        }
    }
}
