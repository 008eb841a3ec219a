/*
 * Drives a gamepad rumble on input 0 whose strength fades with the player's distance and pulses
 * with a fast sine wave. Init creates and registers the rumble, each Update sets its power, and
 * Remove unregisters it. FadeIn and FadeOut only toggle Active.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using TE;
using TE.Graphics;
using AdvanceMath;
using AdvanceMath.Geometry2D;
#endregion

#region Nameless
namespace TheSwapper
{
	/// <summary>
	/// Makes the local player rumble after a certain range.
	/// </summary>
	[EditableAttribute("Rumbler", Group = "Fx")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class Rumbler : ScaleModifiesRadiusInEditorEntity, IInitializable, IFadeable
	{
		GamepadRumble rumble;
		GameControllerBaseImpl gameController;

		public Rumbler()
		{
			IsVisible = false;
			IsUpdatedAlways = true;
			if (Globals.inEditor)
			{
				Radius = 100;
			}
		}

		[Editable("Power")]
		public float Power { get; set; }

		[Editable("Active")]
		public bool Active { get; set; }

		float time;

		public override void Update(float deltaTime, float realDeltaTime)
		{

			if (rumble == null)
				return;

			if (!Active)
			{
				// When inactive, power is set to 0 and the rumble stays registered.
				rumble.SetPower(0);
				return;
			}
			float factor = 1.0f;
			if (gameController.playerCharacter != null)
			{
				float dist = (gameController.playerCharacter.Position - position).Magnitude;
				// Factor is 1 at the Rumbler's position and falls to 0 at Radius. Max keeps the
				// range at least 1, so a zero Radius still gives a usable range.
				factor = 1.0f - Matf.GetNormalizedClampedPositionBetweenValues(0, System.Math.Max(Radius, 1), dist);
			}

			time += realDeltaTime;
			// (1 + sin) * 0.5 swings between 0 and 1, so the output ranges from 0 to factor *
			// Power.
			float current = factor * Power * (1 + (float)System.Math.Sin((time * 330))) * 0.5f;
			rumble.SetPower(current);
		}

		public override void Remove()
		{
			if (rumble != null)
			{
				InputManager.GetInput(0).GamepadRumbler.RemoveRumble(rumble);
			}
			rumble = null;
			base.Remove();
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

			rumble = new GamepadRumble(0, 0, false, false);
			InputManager.GetInput(0).GamepadRumbler.AddRumble(rumble);
		}

		public void FadeOut(float speed)
		{
			Active = false;
		}

		public void FadeIn(float speed)
		{
			Active = true;
		}
	}
}
#endregion
