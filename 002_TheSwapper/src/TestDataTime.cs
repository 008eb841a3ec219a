/*
 * Serializable test log record holding a text, a time and a type, each stored under a short
 * serialization key. It adds itself to the log as soon as it is constructed.
 */
using System;
using TE;
using AdvanceMath;
using TE.MathLib;
using TE.ContentPipeline;
using System.ComponentModel;

namespace TheSwapper
{
	#region [ TestDataTime ]
	
	[TrueEngineSerializable("TDT")]
	public class TestDataTime : TestData
	{
		public TestDataTime(string text, float time, TestDataTimeType type)
		{
			this.Text = text;
			this.Time = time;
			this.Type = type;

			// Runs after all three properties are set, so the log receives a complete record.
			this.AddToLog();
		}

		[TrueEngineSerializable("TXT")]
		public string Text { get; set; }

		[TrueEngineSerializable("TI", DefaultValue = 0)]
		public float Time { get; set; }

		[TrueEngineSerializable("TY", DefaultValue = TestDataTimeType.TextLogOpenedTime)]
		public TestDataTimeType Type { get; set; }
	}
	#endregion
}
