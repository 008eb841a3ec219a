/*
 * Plays a water-drop sound at a random point near the entity after a random wait, then draws the
 * next wait. Update counts down in game time, and each sound is a uniformly random entry of
 * Program.Assets.sndWaterDrop.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[EditorIcon("audio_editoricon")]
	[Editable("SoundEnvironmentSpawnerWaterDrips", Group = "Audio:AudioPlayers", EditorImageName = "audio_editoricon")]
	public class SoundEnvironmentSpawnerWaterDrips : Entity, IAffectsAudio
	{
		float timeLeftUntilNextSound;

		public SoundEnvironmentSpawnerWaterDrips()
		{
			IntervalTimeMin = 1.0f;
			IntervalTimeMax = 10.0f;
			SoundPosRandomnessX = 1500; //1/2 of scene witdth
			SoundPosRandomnessY = 2500; //1/2 of scene height
			BoundingShape = new Sphere3D(new Vector3D(), 5000);
			// The first wait uses the default range of 1 to 10; interval values assigned later
			// only affect waits drawn after a sound.
			this.timeLeftUntilNextSound = Matf.Random.Float(IntervalTimeMin, IntervalTimeMax);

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

		[Editable("SoundPosRandomnessX")]
		public float SoundPosRandomnessX
		{
			get;
			set;
		}

		[Editable("SoundPosRandomnessY")]
		public float SoundPosRandomnessY
		{
			get;
			set;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			this.timeLeftUntilNextSound -= deltaTime;
			if (this.timeLeftUntilNextSound < 0.0f)
			{
				this.timeLeftUntilNextSound = Matf.Random.Float(IntervalTimeMin, IntervalTimeMax);
				// The offset spreads up to ±X horizontally and ±Y vertically with no Z spread, so
				// the defaults reach 1500 by 2500 from Position.
				var pos = this.Position + Matf.Random.Vector3D(-this.SoundPosRandomnessX, this.SoundPosRandomnessX, -this.SoundPosRandomnessY, this.SoundPosRandomnessY, 0, 0);
				// Next(Length) returns 0 to Length-1, here one of eight drops.
				var id = ((System.Random)Matf.Random).Next(Program.Assets.sndWaterDrop.Length);
				SoundManager.PlaySound(Program.Assets.sndWaterDrop[id], pos);
			}
		}
	}
}
