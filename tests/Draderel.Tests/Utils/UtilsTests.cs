using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Draderel.Utils;
using Xunit;

namespace Draderel.Tests.Utils
{
	public class UtilsTests
	{
		[Fact]
		public void TextHelpers_CutHasContentAndDecode()
		{
			Assert.Equal("Hello ...", "Hello wonderful world".Cut(12));
			Assert.Equal("abcde", "abcdefgh".Cut(5, Points.None));
			Assert.False("  ".HasContent(true));
			Assert.True(((object)"x").HasContent());
			Assert.True("Ja".Contains(false, "ja", "nein"));
			Assert.True("y".DecodeBool(false));
			Assert.Equal(12, "a12b34".ExtractDigitsToInt());
		}

		[Fact]
		public void TextHelpers_CutAndSplitMarkMediumLimitsWithThreePoints()
		{
			Assert.Equal("Bestell...", "Bestellbestaetigung".Cut(10));
			Assert.Equal(new[] { "Bestell", "...", "bestaetigung" }, TextUtils.Split("Bestellbestaetigung", 10, Points.NotSpecified));
		}

		[Fact]
		public void Md5Hash_IsLowercaseHex()
		{
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".CalculateMd5Hash());
		}

		[Fact]
		public void Color_ToLongReadsSmallValuesAsSixHexDigits()
		{
			// 0x000123 is R 0, G 1, B 0x23, packed as R + 256 G + 65536 B.
			Assert.Equal(256L + 35 * 65536, ColorUtils.ToLong(0x000123));
		}

		[Fact]
		public void Zip_AddedFilesComeBackOut()
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "in", "sub"));
			File.WriteAllText(Path.Combine(dir, "in", "sub", "a.txt"), "content");
			var zipFile = Path.Combine(dir, "x.zip");
			var zip = Zip.Create(zipFile);
			Zip.AddFile(zip, Path.Combine(dir, "in", "sub", "a.txt"), Path.Combine(dir, "in") + Path.DirectorySeparatorChar);
			Zip.Close(zip);

			using (var input = Zip.Open(zipFile))
			{
				var entry = input.GetNextEntry();
				Assert.Equal("sub/a.txt", entry.Name);
				Zip.ExtractFile(input, Path.Combine(dir, "out", entry.Name));
			}
			Assert.Equal("content", File.ReadAllText(Path.Combine(dir, "out", "sub", "a.txt")));
		}

		[Fact]
		public void Csv_ParsesHeaderAndRows()
		{
			var csv = Csv.Parse("id;name\r\n1;Tisch\r\n\r\n2;Stuhl");
			Assert.Equal(2, csv.Values.Length);
			Assert.Equal("Stuhl", csv[1, "name"]);
			Assert.Null(csv[0, "missing"]);
		}

		[Fact]
		public void Csv_RejoinsEveryQuotedFieldHoldingTheSeparator()
		{
			var csv = Csv.Parse("id;a;b\r\n1;\"x;y\";\"z;w\"");
			Assert.Equal("\"xy\"", csv[0, "a"]);
			Assert.Equal("\"zw\"", csv[0, "b"]);
		}

		[Fact]
		public void Option_MapsAndParsesOnlyPresentValues()
		{
			Assert.Equal(42, Option<string>.First(new[] { "42" }).ParseInt32().GetOrDefault(-1));
			Assert.Equal(-1, Option<string>.Create(null).ParseInt32().GetOrDefault(-1));
			Assert.IsType<None<int>>(Option<string>.Create("x").ParseInt32());
			Assert.IsType<None<int>>(Option<string>.Create("x").CatchMap<int>(s => throw new IOException()));
			Assert.Equal(new[] { 1, 2 }, Option<int[]>.Create(new[] { 1, 2 }).Map<int>(a => a).ToArray());
		}

		[Fact]
		public void SqlServerVersion_NewerMajorVersionsAreNotNamed2014()
		{
			string Name(string version) => ((SqlServer)typeof(SQLUtils).GetMethod("ConvertVersionToName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
				.Invoke(null, new object[] { new System.Version(version) })).Version;
			Assert.Equal("2014", Name("12.0.6024.0"));
			Assert.Equal("2016", Name("13.0.5026.0"));
			Assert.Equal("2019", Name("15.0.2000.5"));
			Assert.Equal("2022", Name("16.0.4135.4"));
		}

		[Fact]
		public void Ftp_UploadOfALocalFileThrowsWhenTheServerCannotBeReached()
		{
			// A port that was just free refuses the connection, so the upload cannot succeed.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Assert.Throws<WebException>(() => Ftp.Upload("localhost", "user", "pass", port, true, Path.GetTempFileName()));
		}
	}
}
