/*
 * Exercises Rennora directory copying, image conversion and RSS 2.0 serialization against real
 * temporary files and in-memory bitmaps. Each test builds its own inputs and checks exact results:
 * file contents, pixel colours, image sizes and values read back after deserializing. Tests that
 * touch the disk remove what they made in a finally block, so a failed assertion still cleans up.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Rennora.Imaging;
using Rennora.Rss;
using Rennora.Rss.V20;
using Xunit;
using Directory = Rennora.IO.Directory;
using Guid = System.Guid;
using Image = System.Drawing.Image;
using RssGuid = Rennora.Rss.V20.Guid;

namespace Tests.Rennora
{
    public class IOImagingRssTests
    {
        [Fact]
        public void L6_DirectoryCopy_Recursive_Overwrites_MissingSourceMessage()
        {
            // A GUID in "N" format gives a fresh folder per run, so repeated or parallel runs
            // never share files and one recursive delete removes everything.
            string root = Path.Combine(Path.GetTempPath(), "L6_" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "src"), target = Path.Combine(root, "dst");
            System.IO.Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "new");
            System.IO.Directory.CreateDirectory(Path.Combine(target, "sub"));
            // The target already holds sub/a.txt with "old", so the check after Copy proves it
            // descends into subfolders and overwrites existing files rather than skipping them.
            File.WriteAllText(Path.Combine(target, "sub", "a.txt"), "old");
            try
            {
                Directory.Copy(source, target);
                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
                string missing = Path.Combine(root, "none");
                // This path under root is never created, so Copy must throw, with the fixed prefix
                // followed by the full missing path as its message.
                var ex = Assert.Throws<DirectoryNotFoundException>(() => Directory.Copy(missing, target));
                Assert.Equal("Source folder not found: " + missing, ex.Message);
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A Base64 TIFF with two frames; the split check expects them as 2 by 1 and 3 by 1 pixels,
        /// in that order.
        /// </summary>
        const string TwoPageTiff = "SUkqAAwAAAD/////DgD+AAQAAQAAAAIAAAAAAQMAAQAAAAIAAAABAQMAAQAAAAEAAAACAQMAAQAAABAAAAADAQMAAQAAAAEAAAAGAQMAAQAAAAEAAAAKAQMAAQAAAAEAAAARAQQAAQAAAAgAAAASAQMAAQAAAAEAAAAVAQMAAQAAAAEAAAAWAQMAAQAAAAEAAAAXAQQAAQAAAAQAAAAcAQMAAQAAAAEAAAApAQMAAgAAAAAAAgDAAAAAAAAAAAAADgD+AAQAAQAAAAIAAAAAAQMAAQAAAAMAAAABAQMAAQAAAAEAAAACAQMAAQAAABAAAAADAQMAAQAAAAEAAAAGAQMAAQAAAAEAAAAKAQMAAQAAAAEAAAARAQQAAQAAALoAAAASAQMAAQAAAAEAAAAVAQMAAQAAAAEAAAAWAQMAAQAAAAEAAAAXAQQAAQAAAAYAAAAcAQMAAQAAAAEAAAApAQMAAgAAAAEAAgAAAAAA";

        [Fact]
        public void L7_Image_Base64_Bytes_Multipage_Strokes()
        {
            var bitmap = new Bitmap(4, 3);
            bitmap.SetPixel(1, 1, Color.Red);
            // PNG is lossless, so after the Base64 round trip the red pixel at (1,1) must come
            // back with exactly the same ARGB value.
            Image fromBase64 = ImageUtils.ConvertBase64StringToImage(ImageUtils.ConvertImageToBase64String(bitmap, ImageFormat.Png));
            Assert.Equal(new Size(4, 3), fromBase64.Size);
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)fromBase64).GetPixel(1, 1).ToArgb());
            Assert.Equal(new Size(4, 3), ImageUtils.ConvertBufferToImage(ImageUtils.ConvertImageToByteArray(bitmap, ImageFormat.Bmp)).Size);

            Image[] pages = ImageUtils.SplitMultipageImage(ImageUtils.ConvertBase64StringToImage(TwoPageTiff));
            Assert.Equal(new[] { new Size(2, 1), new Size(3, 1) }, Array.ConvertAll(pages, p => p.Size));
        }

        [Fact]
        public void L7_Strokes_ImageHoldsEveryPoint()
        {
            var line = new Line();
            line.Points.Add(new LinePoint { X = 10, Y = 10 });
            line.Points.Add(new LinePoint { X = 30, Y = 10 });
            // The points form an L from (10,10) right to (30,10) and down to (30,26), a box 20
            // wide and 16 high, which the image holds as 21 by 17 pixels because both end pixels
            // count.
            line.Points.Add(new LinePoint { X = 30, Y = 26 });
            var strokes = (Bitmap)ImageUtils.ConvertLinesToImage(new LineCollection { line }, 1f);
            Assert.Equal(new Size(21, 17), strokes.Size);
            // ConvertLinesToImage shifts the caller's own points so the smallest X becomes 0, here
            // 10 minus 10.
            Assert.Equal(0, line.Points[0].X);
            Assert.Equal(Color.Black.ToArgb(), strokes.GetPixel(0, 0).ToArgb());
            // After the shift the vertical stroke runs at X 20 from Y 0 to 16, so (20,8) lies on
            // it, while (10,8) touches no stroke and stays white.
            Assert.Equal(Color.Black.ToArgb(), strokes.GetPixel(20, 8).ToArgb());
            Assert.Equal(Color.White.ToArgb(), strokes.GetPixel(10, 8).ToArgb());
        }

        [Fact]
        public void L9_Rss_ToXml_FromXml_Files()
        {
            // Channel elements live in the parallel arrays Items and ItemsElementName, presized to
            // three for the Add calls at indices 0 to 2; after the round trip each value and its
            // kind are read back at the same index.
            var channel = new RssChannel { Items = new object[3], ItemsElementName = new RssChannelChoiceType[3] };
            channel.Add(0, RssChannelChoiceType.title, "News");
            channel.Add(1, RssChannelChoiceType.link, "http://x.org/");
            channel.Add(2, RssChannelChoiceType.cloud, new Cloud { domain = "x.org", protocol = CloudProtocol.xmlrpc });
            channel.item = new[] { new RssItem { title = "First", guid = new RssGuid { Value = "1", isPermaLink = false }, enclosure = new Enclosure { url = "http://x.org/a.mp3", type = "audio/mpeg" } } };
            string xml = Serializer.ToXml(new RssFeed { channel = channel }, typeof(RssFeed));
            Assert.Contains("version=\"2.0\"", xml);
            // The enum member xmlrpc is written as xml-rpc, and version 2.0 appears although the
            // test never sets it.
            Assert.Contains("protocol=\"xml-rpc\"", xml);

            // GetTempFileName creates an empty file, which StringToFile overwrites and the finally
            // block deletes.
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(Serializer.StringToFile(file, xml));
                var feed = (RssFeed)Serializer.FromXml(Serializer.StringFromFile(file), typeof(RssFeed));
                Assert.Equal("News", feed.channel.Items[0]);
                Assert.Equal(RssChannelChoiceType.link, feed.channel.ItemsElementName[1]);
                Assert.Equal(CloudProtocol.xmlrpc, ((Cloud)feed.channel.Items[2]).protocol);
                Assert.Equal("First", feed.channel.item[0].title);
                Assert.False(feed.channel.item[0].guid.isPermaLink);
                Assert.Equal("audio/mpeg", feed.channel.item[0].enclosure.type);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
