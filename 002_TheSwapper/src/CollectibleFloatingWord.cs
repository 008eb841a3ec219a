/*
 * Shows a translated word in the level that the player collects by touching it. Update spawns
 * distortion particles while the word is uncollected. It also tests the player against the
 * rectangle built by TextKey and, once Collect has run, fades the alpha down. Init stores the game
 * controller that those collision checks need. It also reads the current profile, so a word
 * collected earlier starts at 0.2 alpha and a new one at 0.6. Collecting records textKey as a
 * progress key in the current profile.
 */
using System;
using TE;
using TE.Content;
using TE.Utils;
using System.ComponentModel;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
	[Obfuscation(Feature = "properties renaming")]
	[EditorIcon("collectibleword_editoricon")]
	public class CollectibleFloatingWord : Entity, IInitializable, IDontFlipXOnEditor
	{
		private GameControllerBaseImpl gameController = null;
		private bool isFading = false;
		private string targetWordKey;
		/// <summary>
		/// Measured text size, set by the TextKey setter; it sizes both the bounding rectangle and
		/// the area where particles spawn.
		/// </summary>
		private float w, h;
		private bool isCollected;
		/// <summary>
		/// Phase of the alpha pulse, wrapped back into 0..2π on each Update.
		/// </summary>
		private float sineSeed;
		readonly ITextStyle font = Program.Assets.fontDefault;
		private float emitTime;
		private string textKey = "";
		private string text = "";
		ColorF color = ColorF.White;

		public CollectibleFloatingWord()
		{
			RenderMoment = RenderMoment.BACKGROUND_5_FAR;
			this.XScale = 2f;
			this.YScale = 2f;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if( !this.isCollected )
			{
				this.emitTime += deltaTime;

				// The timer is reset to zero instead of reduced by the threshold, so leftover time
				// is dropped and at most one particle spawns per Update.
				if( this.emitTime > 0.033333335f  )
				{
					this.emitTime = 0f;

					float xOffset = w/2;
					// Spawn points span half the text width either side of XPosition and up to h
					// from YPosition, matching the rectangle's w/2 horizontal anchor.
					float xo = this.XPosition + Matf.Random.Float(-xOffset, xOffset);
					float yo = this.YPosition + Matf.Random.Float(h);
					Vector3D pos = new Vector3D(xo, yo, this.ZPosition);
					pos.RotateZ(this.ZAngle);
					new ParticleFireDistortion(pos, this.ZAngle - 90.0f, 1.0f);
				}
			}

			// This runs every frame, even after collection; Collect ignores repeat calls once
			// isFading is set.
			if( gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.CollidesWith(this.BoundingShape) )
				this.Collect();
			
			if( this.isFading )
			{
				// Uses real time, so the fade runs at 0.5 alpha per second whatever the game
				// speed; from 0.6 it would take 1.2 s to reach zero.
				this.Alpha -= realDeltaTime * 0.5f;
				
				// Without a level change configured, the alpha stops at 0.2, so the word stays
				// visible but dimmed, the same look Init gives an already collected word.
				if(this.DontChangeLevelWhenCollected || DoorTargetLevelName==null)
					this.Alpha = Math.Max(0.2f, this.Alpha);

				if( this.Alpha < 0 )
				{
					if(!this.DontChangeLevelWhenCollected && DoorTargetLevelName != null && gameController != null)
					{
						throw new Exception("SHOULD NOT BE USE ANYMORE");
					}
					else
						this.Remove();
				}
			}

			// The draw colour starts from Alpha every frame and is then pulsed, so the pulse never
			// builds up.
			this.color.A = this.Alpha;

			if( !this.isCollected  )
			{
				this.sineSeed += deltaTime * 3;
				
				if( this.sineSeed > Matf.TwoPi )
					this.sineSeed -= Matf.TwoPi;

				// Sin runs from -1 to 1, so this subtracts between 0 and 0.6·Alpha; at Alpha 0.6
				// the drawn alpha swings between 0.6 and 0.24.
				this.color.A -= ((float)Math.Sin(this.sineSeed) + 1) * this.Alpha * 0.3f;
			}

			base.Update(deltaTime, realDeltaTime);
		}

		public override void Draw()
		{
			this.font.SetCorrection(true);
			this.font.DrawString(this.text, this.XPosition, this.YPosition, ZPosition, this.color, this.XScale, this.YScale, ZAngle, TextAlignment.CENTER);
		}

		[Editable("TextKey")]
		public string TextKey
		{
			get { return this.textKey; }
			set
			{
				// A key with no translation (Get returns null) is ignored, leaving the previous
				// text, size and bounds in place.
				string val = TranslationManager.Get(value);
				if( val != null )
				{
					this.targetWordKey = value;
					this.textKey = value;
					this.text = val;
                
					this.font.SetCorrection(true);

					this.w = font.GetWidth(this.text);
					this.h = font.GetHeight(this.text);

					// The rectangle is built from the position and angle at the moment the key is
					// set.
					this.BoundingShape = new OBRect2D(this.XPosition, this.YPosition, w, h,
					 w / 2, 0, ZPosition, ZAngle);

					// this resets the scale
					this.XScale = this.XScale;
					this.YScale = this.YScale;
				}
			}
		}

		public void Collect()
		{
			if( !isFading )
			{
				this.isFading = true;
		
				if(!this.isCollected)
				{
					// The isCollected guard stops the key being added twice, including for words
					// that Init already marked as collected.
					ProfileManager.CurrentProfile.AddProgressKey(this.textKey);
					this.isCollected = true;
				}

				if( !this.DontChangeLevelWhenCollected  && this.DoorTargetLevelName!=null)
				{
					// Reads gameController.playerCharacter without a null check; the call from
					// Update only happens after both were checked.
					new SphereDistorterTeleport(gameController.playerCharacter.XPosition, gameController.playerCharacter.YPosition, -30.0f, 0.8f, 10, gameController.playerCharacter.MovementPhysicsBodyDegreeAngle);
				}
			}

		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// A controller that is not GameControllerBaseImpl makes this cast throw
			// InvalidCastException; null passes through as null and disables collision checks.
			this.gameController = (GameControllerBaseImpl) gameControllerThatInitializes;
			if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(this.textKey))
			{
				this.isCollected = true;
				this.Alpha = 0.2f;
			}
			else this.Alpha = 0.6f;
		}

        [Description("The name of the level this door leads to WITHOUT file extension or path (i.e) \"introduction\".")]
        [Editable("DoorTargetLevelName", DefaultValue="")]
        public string DoorTargetLevelName
        { get; set; }

		[Editable("DontChangeLevelWhenCollected", DefaultValue=false)]
		public bool DontChangeLevelWhenCollected
		{ get; set; }

		#region IDontFlipXOnEditor Members
		public void OnFlipXScale()
		{
		}

		/// <summary>
		/// OnFlipXScale is empty and this returns true, so flipping in the editor leaves the word
		/// unchanged.
		/// </summary>
		public bool IsXPosFlipped
		{
			get { return true; }
		}
		#endregion
	}
}
