/*
 * Reads the debug file "russian text.txt" from the data folder and writes its content to the log.
 */
using TE;

namespace TE.Tests
{
    public class RussianTextEncodingTest
    {
		public static void Test()
		{
			var path = FileHandling.PathData + FileHandling.ExcludedFilePathContains + "debugdata"
                + FileHandling.DirectorySeparator + "russian text.txt";

			string result = FileHandling.GetTextFileContent(path);

			Log.Write(result);
		}
    }
}
