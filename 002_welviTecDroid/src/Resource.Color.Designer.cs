#pragma warning disable 1591

namespace welviTec.Droid {
	
	
	/// <summary>
	///  Auto-generated wrapper class to make access to the Android resources easier.
	/// </summary>
	public partial class Resource {
		public partial class Color {
			
			static Color() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591
