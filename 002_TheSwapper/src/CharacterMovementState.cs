/*
 * Holds per-character movement values: left and right key timers, running flags for this and the
 * previous frame, and wobble offsets.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
	public class CharacterMovementState
	{
		public float keyLeftTimer;
		public float keyRightTimer;
		
		public bool isRunning;
		public bool isRunningPrev;
		
        public float runWobbleSineSeed;
        public float runWobbleOffset;
		public float fallWobbleVelocity;
		public float fallWobbleOffset;
        public float runItemOffset;
	}
}
