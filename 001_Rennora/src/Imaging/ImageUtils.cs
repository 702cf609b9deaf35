using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;


namespace Rennora.Imaging {

	/// <summary>
	/// A single pen stroke made of ordered points.
	/// </summary>
	public class Line {
		private LinePointCollection points = new LinePointCollection();

		public LinePointCollection Points {
			get { return points; }
		}
	}

	public class LineCollection: List<Line> {
		public LineCollection() {
		}
	}
	
	public class LinePointCollection: List<LinePoint> {
		public LinePointCollection() {
		}
	}

	public class ImageUtils {

		/// <summary>
		/// This function accepts an image , converts it to an array of bytes, 
		/// and converts the array of bytes to a string and returns the string
		/// </summary>
		/// <param name="image">The image that needs to be converted</param>
		/// <param name="format">The <see cref="System.Drawing.Imaging.ImageFormat"/> 
		/// that will be used to convert the image to bytes.</param>
		/// <returns>string</returns>
		public static string ConvertImageToBase64String(System.Drawing.Image image, 
			ImageFormat format) {
			return ImageUtils.BufferToBase64String(ConvertImageToByteArray(image, format));
		}

		///<summary>
		/// This overloaded function accepts an image, converts it to a array of bytes, and 
		/// converts the array of bytes to a string and returns the string
		/// The default image format used is Jpeg
		/// </summary>
		/// <param name="image">The image that needs to be converted</param>
		/// <returns>string</returns>
		public static string ConvertImageToBase64String(System.Drawing.Image image) {
			return ImageUtils.BufferToBase64String(ConvertImageToByteArray(image, ImageFormat.Jpeg));
		}

		/// <summary>
		/// Image.FromStream needs its stream for the life of the image, so the stream is left open
		/// for the image to hold; later saves and frame access read from it.
		/// </summary>
		public static System.Drawing.Image ConvertBase64StringToImage(string imageString) {
			System.Drawing.Image img;
			MemoryStream ms = new MemoryStream(ConvertBase64StringToBuffer(imageString));
			img = System.Drawing.Image.FromStream(ms, true);
			return img;
		}

		public static System.Drawing.Image ConvertBufferToImage(byte[] imageString) {
			System.Drawing.Image img;
			// Left open, as above: the image reads its stream for as long as it lives.
			MemoryStream ms = new MemoryStream(imageString);
			img = System.Drawing.Image.FromStream(ms, true);
			return img;
		}

		public static byte[] ConvertBase64StringToBuffer(string imageString) {
			return Convert.FromBase64String(imageString);
		}

		/// <summary>
		/// This function converts an image to an array of bytes 
		/// </summary>
		/// <param name="imageToConvert">The image that needs to be converted</param>
		/// <param name="format">The <see cref="System.Drawing.Imaging.ImageFormat"/> 
		/// that will be used to convert the image to bytes.</param>
		/// <returns>byte[]</returns>
		public static byte[] ConvertImageToByteArray(System.Drawing.Image imageToConvert, 
			ImageFormat format) {
			byte[] buffer;
			using (MemoryStream ms = new MemoryStream()) {
				imageToConvert.Save(ms, format);
				buffer = ms.ToArray();
			}
			return buffer;
		}

		/// <summary>
		/// This function converts a byte array to an image string
		/// </summary>
		/// <param name="buffer">Byte Array</param>
		/// <returns>string</returns>
		public static string BufferToBase64String(byte[] buffer) {
			string base64String = Convert.ToBase64String(buffer);
			return base64String;
		}

		public static Image[] SplitMultipageImage(Image img) {
			// Uses only the first frame dimension, which for TIFF is pages.
			Guid objGuid = img.FrameDimensionsList[0];
			FrameDimension objDimension = new FrameDimension(objGuid);
			//Gets the total number of frames in the .tiff file
			int noOfPages = img.GetFrameCount(objDimension);
			// Each page is copied into its own Bitmap, so the results stay valid once the source
			// image changes frames.
			Image[] imgList = (Image[])new Bitmap[noOfPages];

			for (int i = 0; i < noOfPages; i++) {
				// Moves the source image's active frame; after the loop it is left on the last
				// page.
				img.SelectActiveFrame(objDimension, i);
				imgList[i] = new Bitmap(img);
			}
			return imgList;
		}

		/// <summary>
		/// Points are drawn at their own coordinates, so they must already fall inside size to
		/// show.
		/// </summary>
		public static Image ConvertLinesToImage(LineCollection lines, float lineWidth, Size size) {
			Bitmap image = new Bitmap(size.Width, size.Height);
			using (Pen pen = new Pen(Color.Black, lineWidth))
			using (Brush brush = new SolidBrush(Color.White)) {
				Graphics gp = Graphics.FromImage(image);
				gp.FillRectangle(brush, new Rectangle(0, 0, image.Width, image.Height));
				foreach (Line line in lines) {
					Point[] points = GetPointsFromLine(line);
					//handle lines with one dot
					if (points.Length >= 2) {
						gp.DrawLines(pen, points);
					}
				}
				gp.Dispose();
			}
			return image;
		}

		/// <summary>
		/// Shifts the strokes in place so the smallest point becomes the origin; the caller's
		/// points change.
		/// </summary>
		public static Image ConvertLinesToImage(LineCollection lines, float lineWidth) {
			Point smallestPoint;
			//Calculate the size of the Image from the resulting small/large points
			Size size = ImageUtils.CalculateImageSize(lines, out smallestPoint);
			//Adjust the lines coord by the smallest points
			ImageUtils.AdjustLines(lines, smallestPoint);
			//Hand over the size of image to the Graphics Object
			return ImageUtils.ConvertLinesToImage(lines, lineWidth, size);
		}

		private static void AdjustLines(LineCollection lines, Point adjustment) {
			foreach (Line line in lines) {
				foreach (LinePoint point in line.Points) {
					point.X = point.X - adjustment.X;
					point.Y = point.Y - adjustment.Y;
				}
			}
		}

		private static Size CalculateImageSize(LineCollection lines, out Point smallestPoint) {
			// Throws if there are no lines or the first line has no points.
			smallestPoint = new Point(lines[0].Points[0].X, lines[0].Points[0].Y);
			Point bigPoint = new Point(lines[0].Points[0].X, lines[0].Points[0].Y);
			foreach (Line line in lines) {
				foreach (LinePoint point in line.Points) {
					//get the biggest point and the smallest point in the lines
					if (point.X < smallestPoint.X) { smallestPoint.X = point.X; }
					if (point.Y < smallestPoint.Y) { smallestPoint.Y = point.Y; }
					if (point.X > bigPoint.X) { bigPoint.X = point.X; }
					if (point.Y > bigPoint.Y) { bigPoint.Y = point.Y; }
				}
			}
			// calc new size
			int newXsize = bigPoint.X - smallestPoint.X + 1;
			int newYsize = bigPoint.Y - smallestPoint.Y + 1;
			// return the size if its okay, else return a default of 1 x 1
			return new Size((newXsize == 0 ? 1 : newXsize), (newYsize == 0 ? 1 : newYsize));
		}

		private static Point[] GetPointsFromLine(Line line) {
			// build a rectangle array
			Point[] points = new Point[line.Points.Count];
			for (int i = 0; i < line.Points.Count; i++) {
				points[i] = new Point(line.Points[i].X, line.Points[i].Y);
			}
			return points;
		}
	}
}
