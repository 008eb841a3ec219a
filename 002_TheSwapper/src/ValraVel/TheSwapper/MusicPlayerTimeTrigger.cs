/*
 * Time-keyed entry for an editable, serializable collection. TimeSeconds and TriggerGroup are
 * saved, while IsTriggered has no serialization attribute and holds run-time state only.
 */
namespace ValraVel.TheSwapper
{
    using ValraVel.TrueEngine;

    [TrueEngineSerializable("MusicPlayerTimeTrigger")]
    public class MusicPlayerTimeTrigger : ITrueEngineSerializableEditableCollectionItem
    {
        private float time;
        private string triggerGroup;
        private bool isTriggered;

        [TrueEngineSerializable("TimeSeconds")]
        public float TimeSeconds { get { return this.time; } set { time = value; } }

        [TrueEngineSerializable("TriggerGroup")]
        public string TriggerGroup { get { return this.triggerGroup; } set { triggerGroup = value; } }

        public bool IsTriggered { get { return this.isTriggered; } set { isTriggered = value; } }

        public string GetDisplayText()
        {
            string creationGroup = " TriggerGroup: ";

            // A time of 2.5 with group "a" gives the converted time followed by " TriggerGroup:
            // a".
            return ValueTypeStringConverter.ToStringInvariant(this.TimeSeconds) + creationGroup + this.TriggerGroup;
        }
    }
}
