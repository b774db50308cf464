/*
 * Static constructor refreshes resource id values before Resource is first used.
 */
using Android.Runtime;

namespace Zalrevel.Dfu.Bindings.Android
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
		
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
