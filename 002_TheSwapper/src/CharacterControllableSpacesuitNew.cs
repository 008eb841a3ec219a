/*
 * Builds the playable spacesuit character at a point. The two shorter constructors pass false or
 * null for the options they omit, and all three reach one full constructor. That constructor
 * places the character very far forward in Z and initialises it in the collision group supplied by
 * the character manager. It may give the character a swapper device, then sets the facing,
 * flipping the character when it faces left and optionally mirroring it around the X axis.
 */
using AdvanceMath;
using TE;
using TE.Graphics.RenderTargets;
using TE.MathExtensions;

namespace TheSwapper
{
	public class CharacterControllableSpacesuitNew : CharacterControllableNew
	{
		public CharacterControllableSpacesuitNew( float x, float y, FacingDirection face, bool isClone,
		                                            bool hasHeadLight, GameControllerBaseImpl controller )
			: this( x, y, face, isClone, hasHeadLight, false, false, controller )
		{
			
		}
		public CharacterControllableSpacesuitNew( float x, float y, FacingDirection face, bool isClone,
		                                            bool hasHeadLight, bool isFlippedAroundXAxis, bool dontGetSwapperDevice,
		                                            GameControllerBaseImpl controller ) :
			this( x, y, face, isClone, hasHeadLight, isFlippedAroundXAxis, dontGetSwapperDevice, false, controller, null,
			false )
		{
		}

		public CharacterControllableSpacesuitNew( float x, float y, FacingDirection face, bool isClone,
		                                            bool hasHeadLight, bool isFlippedAroundXAxis, bool dontGetSwapperDevice,
		                                            bool forceGetSwapperDevice, GameControllerBaseImpl controller,
		                                            string customTextureNamePrefix, bool hasFaceLight )
			:
				base( isClone, controller, customTextureNamePrefix )
		{
			// Set before Init, so the character is placed very far forward in Z.
			ZPosition = 100000000;
			HasHeadLight = hasHeadLight;
			this.hasFaceLight = hasFaceLight;

			PhysicsCollisionGroup group = controller.characterManager.GetCharacterGroup();

			Init( new Vector3D( x, y, 0 ), group );

			// forceGetSwapperDevice wins over dontGetSwapperDevice. Without either flag, the
			// device is given only when the saved item progress holds the device's key.
			if ( forceGetSwapperDevice ||
				( !dontGetSwapperDevice && ItemHelper.HasItemProgressKey( typeof ( SwapperDevice ) ) ) )
			{
				SwapperDevice swapper = new SwapperDevice( controller, new Vector3D( x, y, 2.24f ),
				                                           PhysicsCollisionGroup.CharacterGroup2, !isClone, this );
				PickItem( swapper, false );
			}

			// None is treated as Right. The later Left check then leaves a None-facing character
			// unflipped.
			if ( face == FacingDirection.None )
			{
				face = FacingDirection.Right;
			}
			// Sets the facing first, then flips the sprite only for Left.
			SetFaceAndFaceprev( face );
			if ( face == FacingDirection.Left )
			{
				Flip();
			}

			if ( isFlippedAroundXAxis )
			{
				FlipAroundXAxis( true );
			}
		}
	}
}
