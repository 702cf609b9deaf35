namespace Rennora.Imaging {
	/// <summary>
	/// One point of a pen stroke; ImageUtils shifts it in place.
	/// </summary>
	public class LinePoint {
		private int x;
		private int y;

		public int X {
			get { return x; }
			set { x = value; }
		}

		public int Y {
			get { return y; }
			set { y = value; }
		}
	}
}
