/*
 * Exposes an AnimatedSkeletonEntity as an ITriggable under a group name. Only a message-based
 * trigger of type Animation does anything: it calls the parent's TriggerAnimation with this group
 * name, and every other trigger call is ignored.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class AnimatedSkeletonTriggableHelper: AlwaysUpdatedRendered, ITriggable
	{
		private readonly AnimatedSkeletonEntity parent;

		public AnimatedSkeletonTriggableHelper(AnimatedSkeletonEntity parent, string triggableGroupName)
		{
			this.parent = parent;
			this.TriggableGroupName = triggableGroupName;
		}

		#region ITriggable Members

		public string TriggableGroupName { get; set; }

		public void OnTriggerTrue()
		{
			// Do nothing
		}

		public void OnTriggerFalse()
		{
			// Do nothing
		}
		#endregion

		public void OnTriggerTrue(TriggerMessage msg)
		{
			if (msg.messageType == TriggerMessageType.Animation)
			{
				this.parent.TriggerAnimation(this.TriggableGroupName);
			}
		}

		public void OnTriggerFalse(TriggerMessage msg)
		{
			// Do nothing
		}
	}
}
