using System.Collections;
using System.IO;
using DynoLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dynamo3.Tests
{
	public class ThemeFileTests
	{
		[Fact]
		public void LoadFileSettingsReadsWhatSaveFileSettingsWrote()
		{
			string file = Path.GetTempFileName();
			Hashtable theme = new Hashtable();
			theme["close image"] = "IMAGEDIR" + "close.png";
			theme["background color"] = "0,0,0";
			Helpers.SaveFileSettings(theme, file);
			File.AppendAllText(file, "// comment=skipped\nno separator\na=b=c\nbackground color = 1,2,3\ntheme=THEMEDIR|DYNODIR\n");

			Hashtable read = Helpers.LoadFileSettings(file);

			string dir = Helpers.ExecutingDir() + "\\";
			Assert.Equal(3, read.Count);
			Assert.Equal(dir + "images\\close.png", read["close image"]);
			Assert.Equal("1,2,3", read["background color"]);
			Assert.Equal(dir + "themes\\|" + dir, read["theme"]);
			Assert.Empty(Helpers.LoadFileSettings(file + ".missing"));
		}
	}
}
