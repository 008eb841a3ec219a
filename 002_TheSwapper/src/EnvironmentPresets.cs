/*
 * Declares the concrete reverb zones that editors can place, each an EnvironmentArea whose only
 * code is a parameterless constructor. That constructor hands a fixed preset key to the base,
 * which lower-cases it for the SoundManager reverb lookup and keeps the original spelling as Key.
 * The Editable attribute puts every class in the editor's Audio group with the same icon, so
 * choosing a class means choosing a preset. Sizing, registration with the sound core and
 * refreshing the preset all come from the base class.
 */
using TE;

namespace TheSwapper
{
	#region EnvironmentAreaCustom
	/// <summary>
	/// Uses the parameterless base constructor, so neither preset nor key is set at construction.
	/// An editor must fill Key before there is a preset to register, and the setter keeps the old
	/// values when its lookup finds nothing.
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaCustom", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaCustom : EnvironmentArea
	{
		public EnvironmentAreaCustom()
			: base()
		{

		}
	}
	#endregion

	#region Presets
	/// <summary>
	/// The base looks up the reverb as "pipelarge", while Key and ToString keep "PipeLarge", so
	/// ToString gives "EnvironmentArea - PipeLarge".
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaPipeLarge", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaPipeLarge : EnvironmentArea
	{
		public EnvironmentAreaPipeLarge()
			: base( "PipeLarge" )
		{
		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaFactoryHall", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaFactoryHall : EnvironmentArea
	{
		public EnvironmentAreaFactoryHall()
			: base( "FactoryHall" )
		{
		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaSportEmptystadium", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaSportEmptystadium : EnvironmentArea
	{
		public EnvironmentAreaSportEmptystadium()
			: base( "SportEmptystadium" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaDomeTomb ", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaDomeTomb : EnvironmentArea
	{
		public EnvironmentAreaDomeTomb()
			: base( "DomeTomb" )
		{

		}
	}

	/// <summary>
	/// The reverb lookup uses only the key passed below, lower-cased to "spacestationlongpassage",
	/// and never the editor label, which here lacks the word Area.
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentSpacestationLongpassage", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaSpacestationLongpassage : EnvironmentArea
	{
		public EnvironmentAreaSpacestationLongpassage()
			: base( "SpacestationLongpassage" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaChapel", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaChapel : EnvironmentArea
	{
		public EnvironmentAreaChapel()
			: base( "Chapel" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaPipeResonant", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaPipeResonant : EnvironmentArea
	{
		public EnvironmentAreaPipeResonant()
			: base( "PipeResonant" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaPipeLongthin", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaPipeLongthin : EnvironmentArea
	{
		public EnvironmentAreaPipeLongthin()
			: base( "PipeLongthin" )
		{

		}
	}

	/// <summary>
	/// The key keeps its Mood prefix here ("MoodHell"), unlike EnvironmentAreaPsychotic further
	/// down.
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaMoodHell", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaMoodHell : EnvironmentArea
	{
		public EnvironmentAreaMoodHell()
			: base( "MoodHell" )
		{

		}
	}

	/// <summary>
	/// Like every preset class, this one inherits from the base constructor a MaxRadius of 100000,
	/// a MinRadius of 0, always-on updating and, in the editor, no scaling. Editors can still
	/// change both radii.
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaDrivingTunnel ", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaDrivingTunnel : EnvironmentArea
	{
		public EnvironmentAreaDrivingTunnel()
			: base( "DrivingTunnel" )
		{
		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaCityAbandoned", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaCityAbandoned : EnvironmentArea
	{
		public EnvironmentAreaCityAbandoned()
			: base( "CityAbandoned" )
		{

		}
	}

	/// <summary>
	/// The preset is read when the object is built, but the sound core only receives it when Init
	/// runs CreateEnvironment in the base.
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaCave", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaCave : EnvironmentArea
	{
		public EnvironmentAreaCave()
			: base( "Cave" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaHangar", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaHangar : EnvironmentArea
	{
		public EnvironmentAreaHangar()
			: base( "Hangar" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaArena", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaArena : EnvironmentArea
	{
		public EnvironmentAreaArena()
			: base( "Arena" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaSewerpipe", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaSewerpipe : EnvironmentArea
	{
		public EnvironmentAreaSewerpipe()
			: base( "Sewerpipe" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaDrugged", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaDrugged : EnvironmentArea
	{
		public EnvironmentAreaDrugged()
			: base( "Drugged" )
		{

		}
	}


	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaDizzy", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaDizzy : EnvironmentArea
	{
		public EnvironmentAreaDizzy()
			: base( "Dizzy" )
		{

		}
	}

	/// <summary>
	/// The editor label says MoodPsychotic, but the key sent to the base is just "Psychotic".
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaMoodPsychotic", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaPsychotic : EnvironmentArea
	{
		public EnvironmentAreaPsychotic()
			: base( "Psychotic" )
		{

		}
	}

	/// <summary>
	/// The Outdoors classes below all pass keys that start with Outdoors; for example,
	/// "OutdoorsBackyard" is looked up as "outdoorsbackyard".
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaOutdoorsBackyard", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaOutdoorsBackyard : EnvironmentArea
	{
		public EnvironmentAreaOutdoorsBackyard()
			: base( "OutdoorsBackyard" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaOutdoorsCreek", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaOutdoorsCreek : EnvironmentArea
	{
		public EnvironmentAreaOutdoorsCreek()
			: base( "OutdoorsCreek" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaOutdoorsValley", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaOutdoorsValley : EnvironmentArea
	{
		public EnvironmentAreaOutdoorsValley()
			: base( "OutdoorsValley" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaOutdoorsDeepcanyon", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaOutdoorsDeepcanyon : EnvironmentArea
	{
		public EnvironmentAreaOutdoorsDeepcanyon()
			: base( "OutdoorsDeepcanyon" )
		{

		}
	}

	/// <summary>
	/// The class name and label repeat Outdoors, but the key passed is "OutdoorsRollingplains".
	/// </summary>
	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaOutdoorsOutdoorsRollingplains", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaOutdoorsOutdoorsRollingplains : EnvironmentArea
	{
		public EnvironmentAreaOutdoorsOutdoorsRollingplains()
			: base( "OutdoorsRollingplains" )
		{

		}
	}

	[EditorIcon( "audio_env_editoricon" )]
	[Editable( "EnvironmentAreaForest", Group = "Audio", EditorImageName = "audio_env_editoricon" )]
	public class EnvironmentAreaForest : EnvironmentArea
	{
		public EnvironmentAreaForest()
			: base( "Forest" )
		{

		}
	}
	#endregion
}
