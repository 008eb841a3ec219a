/*
 * Entity with a 1000-radius bounding sphere that counts frame time down. Each time the countdown
 * drops below zero, it draws a new random wait between IntervalTimeMin and IntervalTimeMax plus a
 * random index into Program.Assets.sndWaterDrop. In the editor it also gets behaviour that blocks
 * scaling and only multiselects when its centre lies inside the selection rectangle.
 */
using AdvanceMath;
using System;
using TE;
using TE.Common;

namespace TheSwapper
{
    [EditorIcon("audio_editoricon")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [Editable("SoundEnvironmentSpawnerWaterRadiation", EditorImageName = "audio_editoricon",
        Group = "Audio:AudioPlayers")]
    public class SoundEnvironmentSpawnerRadiation : Entity, IAffectsAudio
    {
        private float timeLeftUntilNextSound = 0;

        public SoundEnvironmentSpawnerRadiation()
        {
            IntervalTimeMin = 1;
            IntervalTimeMax = 10;

            BoundingShape = new Sphere3D(new Vector3D(), 1000);
            // The first wait is drawn here from the defaults 1 and 10, so interval values set
            // after construction only affect the waits that follow.
            timeLeftUntilNextSound = Matf.Random.Float(IntervalTimeMin, IntervalTimeMax);

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.MultiselectOnlyWhenCenterInRectangle = true;
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        [Editable("IntervalTimeMin")]
        public float IntervalTimeMin
        {
            get;
            set;
        }

        [Editable("IntervalTimeMax")]
        public float IntervalTimeMax
        {
            get;
            set;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            timeLeftUntilNextSound -= deltaTime;

            if (timeLeftUntilNextSound < 0)
            {
                timeLeftUntilNextSound = Matf.Random.Float(IntervalTimeMin, IntervalTimeMax);
                Random rand = Matf.Random;
                int soundIndex = rand.Next(Program.Assets.sndWaterDrop.Length);
            }
        }
    }
}
