/*
 * Editable, serializable settings of a text log that decide which story progress key the log
 * unlocks and record its discovery in the current profile. The key comes from one of two scripts.
 * If the AutoAssignTextKey script returns true, each entity gets a number reserved from a
 * per-group counter, remembered under a level-and-entity key. Otherwise the TextKey script's
 * number is used directly. IsAccessed only reads the profile, while OnAccessed records the first
 * access. The string properties expose the scripts' text to a property grid, and the object is
 * stored as Base64 of its serialized form.
 */
using System;
using System.ComponentModel;
using TE;
using TE.Serialization;
using System.Xml.Serialization;
using System.Drawing.Design;
using TE.Scripting;
using System.Reflection;
using AdvanceMath;
using AdvanceMath.Geometry2D;


namespace TheSwapper
{
	[Obfuscation( Feature = "properties renaming" )]
	[TrueEngineSerializable( "TextLogData" )]
	public class TextLogData : ITrueEngineSerializableDataType, ICloneable
	{
		private const string TEXTLOG_SERIALIZATION_HEADER = "#textlog_id#";
        private const string TEXTLOG_LATEST_SERIALIZATION_HEADER = "#textlog_latest_id#";

		/// <summary>
		/// Assembly-qualified name of the multiline text editor that the property grid uses for the
		/// script text properties.
		/// </summary>
		private const string MULTILINE_STRING_EDITOR = "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";



		public TextLogData()
		{
			// Creating all four scripts here keeps the text wrappers and the access methods from
			// dereferencing null on a new instance.
			TextKeyScriptSrc = new ScriptSourceCode();
			AutoAssignTextKeyScriptSrc = new ScriptSourceCode();
			AutoAssignGroupScriptSrc = new ScriptSourceCode();
			AutoAssignStartKeyScriptSrc = new ScriptSourceCode();
		}






		[Category( "TextLog" )]
		[Description( "Can be left empty if AutoAssignTextKey = true." )]
		[Editor( MULTILINE_STRING_EDITOR, typeof( UITypeEditor ) )]
		public string TextKeyScriptSourceCode
		{
			get
			{
				return TextKeyScriptSrc.Text;
			}
			set
			{
				TextKeyScriptSrc.Text = value;
			}
		}

		[Category( "TextLog" )]
		[Description( "Leave empty to return the default value (false)." )]
		[Editor( MULTILINE_STRING_EDITOR, typeof( UITypeEditor ) )]
		public string AutoAssignTextKeyScriptSourceCode
		{
			get
			{
				return AutoAssignTextKeyScriptSrc.Text;
			}
			set
			{
				AutoAssignTextKeyScriptSrc.Text = value;
			}
		}

		[Category( "TextLog" )]
		[Description( "." )]
		[Editor( MULTILINE_STRING_EDITOR, typeof( UITypeEditor ) )]
		public string AutoAssignGroupScriptSourceCode
		{
			get
			{
				return AutoAssignGroupScriptSrc.Text;
			}
			set
			{
				AutoAssignGroupScriptSrc.Text = value;
			}
		}

		[Category( "TextLog" )]
		[Description( "." )]
		[Editor( MULTILINE_STRING_EDITOR, typeof( UITypeEditor ) )]
		public string AutoAssignStartKeyScriptSourceCode
		{
			get
			{
				return AutoAssignStartKeyScriptSrc.Text;
			}
			set
			{
				AutoAssignStartKeyScriptSrc.Text = value;
			}
		}

		[Category( "Achievement" )]
		[Editor( typeof( TE.EscapedStringEditor ), typeof( UITypeEditor ) )]
		[TrueEngineSerializableAttribute( "AchievementKey" )]
		public DynamicValue AchievementKeyDynVal { get; set; }



		/// <summary>
		/// Hidden from the property grid and serialized under the given names; the string
		/// properties above edit their Text.
		/// </summary>
		[Browsable( false )]
		[TrueEngineSerializable( "TextKey" )]
		public ScriptSourceCode TextKeyScriptSrc { get; set; }
		[Browsable( false )]
		[TrueEngineSerializable( "AutoAssignTextKey" )]
		public ScriptSourceCode AutoAssignTextKeyScriptSrc { get; set; }
		[Browsable( false )]
		[TrueEngineSerializable( "AutoAssignGroup" )]
		public ScriptSourceCode AutoAssignGroupScriptSrc { get; set; }
		[Browsable( false )]
		[TrueEngineSerializable( "AutoAssignStartKey" )]
		public ScriptSourceCode AutoAssignStartKeyScriptSrc { get; set; }






		public bool IsAccessed( Entity ent, GameControllerBaseImpl gameController )
		{
			if ( AutoAssignTextKey )
			{
				// The key joins the header, the level name and the entity's UniqueID in invariant
				// form, with no separators. It exists once this entity's log has been accessed.
				string entByte = TEXTLOG_SERIALIZATION_HEADER + gameController.CurrentLevelName +
					ValueTypeStringConverter.ToStringInvariant( ent.UniqueID );
				return ProfileManager.CurrentProfile.IsValueProgressKeyAvailable( entByte );
			}
			else if ( TextKeyScriptSrc.CompiledScript != null )
			{
				float number = TextKeyScriptSrc.CompiledScript.Execute<float>();
				return ProfileManager.CurrentProfile.IsStoryProgressKeyAvailable( number );
			}
			// With neither script compiled, the log counts as already accessed.
			return true;
		}

		public float OnAccessed( Entity ent, GameControllerBaseImpl gameController, out bool wasFirstTimeAccessed )
		{
			float retVal;
			if ( AutoAssignTextKey )
			{
				string entByte = TEXTLOG_SERIALIZATION_HEADER + gameController.CurrentLevelName +
					ValueTypeStringConverter.ToStringInvariant( ent.UniqueID );
				// A first access is detected by the absence of the level-and-entity key. Later
				// accesses return the number stored on the first one.
				wasFirstTimeAccessed = !ProfileManager.CurrentProfile.IsValueProgressKeyAvailable( entByte );
				if ( !wasFirstTimeAccessed )
				{
					retVal = ProfileManager.CurrentProfile.GetValueProgressKeyInt( entByte );
				}
				else
				{
					// The reserved number is mapped to this entity and also added as a story
					// progress key.
					retVal = GetAndReserveAutoAssignedKey();
					ProfileManager.CurrentProfile.AddOrSetValueProgressKey( entByte, retVal );
					ProfileManager.CurrentProfile.AddStoryProgressKey( retVal );

					if ( PrivateConfig.TestDataCollectionEnabled )
					{
						new TestDataTime( retVal.ToStringInvariant(), 0, TestDataTimeType.TextLogFound );
					}
				}
			}
			else if ( TextKeyScriptSrc.CompiledScript != null )
			{
				retVal = TextKeyScriptSrc.CompiledScript.Execute<float>();
				// A scripted key is tracked only as a story progress key, so two logs returning
				// the same number share one discovery.
				wasFirstTimeAccessed = !ProfileManager.CurrentProfile.IsStoryProgressKeyAvailable( retVal );
				if ( wasFirstTimeAccessed )
				{
					ProfileManager.CurrentProfile.AddStoryProgressKey( retVal );

					if ( PrivateConfig.TestDataCollectionEnabled )
					{
						new TestDataTime( retVal.ToStringInvariant(), 0, TestDataTimeType.TextLogFound );
					}
				}
			}
			else
			{
				// Without a key source, every call reports a first access and returns -1.
				wasFirstTimeAccessed = true;
				retVal = -1;
			}
			return retVal;
		}

		private float GetAndReserveAutoAssignedKey()
		{
			// Returns the next free key of the group (or the group's start key if none was reserved yet)
			// and reserves the following one for the next text log.

			string reserveKey = TEXTLOG_LATEST_SERIALIZATION_HEADER;

			// get area name
			ScriptInstance script = AutoAssignGroupScriptSrc.CompiledScript;
			if ( script != null )
			{
				// The group script's string selects a separate counter. Without it, all
				// auto-assigned logs share the bare header.
				reserveKey += script.Execute<string>();
			}

			// Get the start key
			float retVal = 0;
			// Example: if the start key script returns 100, the first log in the group gets 100
			// and the counter becomes 101; the next log gets 101.
			if ( ProfileManager.CurrentProfile.IsValueProgressKeyAvailable( reserveKey ) )
			{
				retVal =
					ProfileManager.CurrentProfile.GetValueProgressKeyInt( reserveKey );
			}
			else
			{
				script = AutoAssignStartKeyScriptSrc.CompiledScript;
				if ( script != null )
				{
					retVal = script.Execute<float>();
				}
			}

				ProfileManager.CurrentProfile.AddOrSetValueProgressKey( reserveKey,
					retVal + 1 );

			return retVal;
		}

		private bool AutoAssignTextKey
		{
			get
			{
				ScriptInstance script = AutoAssignTextKeyScriptSrc.CompiledScript;
				// A missing script means automatic assignment is off.
				return script == null ? false : script.Execute<bool>();
			}
		}






		public string Serialize()
		{
			// The serialized text is Base64-encoded; DeSerialize reverses both steps.
			string s = ClassSerializer.Serialize( this );
			s = StringHelper.EncodeToBase64( s );
			return s;
		}

		public object DeSerialize( string s )
		{
			s = StringHelper.DecodeFromBase64( s );
			// An empty decoded string yields null instead of an object.
			if ( s.Length == 0 )
				return null;
			var deSerialized = new TextLogData();
			ClassSerializer.DeserializeFromString( s, deSerialized );
			return deSerialized;
		}

		public object Clone()
		{
			TextLogData newObj = new TextLogData();
			// Cloning round-trips through the serializer without the Base64 step.
			string serialized = ClassSerializer.Serialize( this );
			ClassSerializer.DeserializeFromString( serialized, newObj );
			return newObj;
		}
	}
}
