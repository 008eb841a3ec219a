/*
 * A door-derived word entity that stays invisible until its progress key becomes available in the
 * current profile. Update polls the profile every few frames until that happens and then calls
 * Init. Init shows the text and builds a black wall rectangle sized from the measured text. The
 * wall is removed again on every editor update and when the entity is removed.
 */
using System;
using TE;
using TE.Content;
using TE.Utils;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
	[EditorIcon("platformword_editoricon")]
	[Obfuscation(Feature = "properties renaming")]
	public class PlatformFloatingWord : DoorImpl, IInitializable, IDontFlipXOnEditor
	{
		private readonly ITextStyle font = Program.Assets.fontDefault;
		private string textKey = "";
		private string text = "";
		readonly ColorF color = ColorF.White;
		/// <summary>
		/// Byte counter; Update checks the profile when it exceeds 3 and then resets it, so the
		/// check runs on every fourth Update (1, 2, 3, 4 → check).
		/// </summary>
		private byte framesSinceLastEnabledCheck = 0;
		private bool isInitialized = false;
		private bool initializedOnLevelStart = true;
		private float w, h;
		private BlackWallRectangleUneditable wall;

		public PlatformFloatingWord()
		{
			this.PlayerSpawnPositionOffset = new Vector2D(0, -200);

			RenderMoment = RenderMoment.BACKGROUND_5_FAR;
			this.XScale = 2f;
			this.YScale = 2f;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			this.framesSinceLastEnabledCheck++;

			// After initialization the counter is no longer reset and simply wraps around in its
			// byte range.
			if (!isInitialized && this.framesSinceLastEnabledCheck > 3)
			{
				this.framesSinceLastEnabledCheck = 0;

				if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(this.textKey))
				{
					this.initializedOnLevelStart = false;
					// Init never reads its controller argument, so passing null is acceptable
					// here.
					this.Init(null);
				}
			}

			base.Update(deltaTime, realDeltaTime);
		}

		public override void EditorUpdate(float deltaTime, float realDeltaTime)
		{
			this.wall.RemoveIfIsNotNull();

			base.EditorUpdate(deltaTime, realDeltaTime);
		}

		public override void Draw()
		{
			// Nothing is drawn until Init has succeeded, so the word stays hidden before its key
			// is available.
			if( this.isInitialized )
			{
				font.SetCorrection(true);
				font.DrawString(this.text, this.XPosition, this.YPosition, ZPosition, color, this.XScale, this.YScale, this.ZAngle, TextAlignment.CENTER);
			}
		}

		[Editable("TextKey")]
		public string TextKey
		{
			get { return this.textKey; }
			set
			{
				string val = TranslationManager.Get(value);
				
				if( val != null )
				{
					// DoorWordKey on the door base takes the same key as the displayed text.
					this.DoorWordKey = value;
					this.textKey = value;
					this.text = val;

					this.font.SetCorrection(true);

					w = font.GetWidth(this.text);
					h = font.GetHeight(this.text);

					// The bounds use the unscaled measured size, anchored at half the width
					// horizontally and at zero vertically.
					this.BoundingShape = new OBRect2D(this.XPosition, this.YPosition, w, h,
					 w / 2, 0, ZPosition, this.ZAngle);

					// this resets the scale
					this.XScale = this.XScale;
					this.YScale = this.YScale;
				}
			}
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			this.DoorId = -9211238;

			// Because && binds tighter than ||, this runs either when IsAlwaysEnabled is set on a
			// word not yet initialized, or whenever the profile has the key.
			if (!this.isInitialized && this.IsAlwaysEnabled || ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(this.textKey))
			{
				this.isInitialized = true;

				this.wall = new BlackWallRectangleUneditable();
				// Scales the wall relative to its start size and makes it 10% wider than the text:
				// w = 100 with startWidth = 50 gives 2·100/50·1.1 = 4.4.
				this.wall.XScale = 2.0f * w / BlackWallRectangleUneditable.startWidth* (float)1.10;
				this.wall.YScale = 2.0f * h / BlackWallRectangleUneditable.startHeight;
				this.wall.Position = this.Position;
				// The wall is moved by one text height along Y from the word's position.
				this.wall.YPosition = this.wall.YPosition + h;
				this.wall.ZAngle = this.ZAngle;
				this.wall.Init(null);

				throw new Exception("SHOULD NOT BE USE ANYMORE");
			}
		}

		[Editable("IsAlwaysEnabled")]
		public bool IsAlwaysEnabled { get; set; }

		public override void Remove()
		{
			// The wall goes with the word, so no standalone wall remains after removal.
			this.wall.RemoveIfIsNotNull();
			base.Remove();
		}

		#region IDontFlipXOnEditor Members
		public void OnFlipXScale()
		{
		}

		public bool IsXPosFlipped
		{
			get { return true; }
		}
		#endregion
	}
}
