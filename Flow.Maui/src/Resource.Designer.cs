#pragma warning disable 1591

namespace Flow.Maui {
	
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
