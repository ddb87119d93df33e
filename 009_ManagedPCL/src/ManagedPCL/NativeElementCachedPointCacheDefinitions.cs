namespace ManagedPCL
{
	/// <summary>
	/// Identifiers of the point caches and heat map colours stored per element
	/// </summary>
	public class NativeElementCachedPointCacheDefinitions
	{
		/// <summary>
		/// The colour ids are 230 to 232. The two point-cache ids are separate values and must not
		/// collide with these.
		/// </summary>
		public static int ELEMENT_HEATMAP_COLOR_ASDESIGNED = 230;
		public static int ELEMENT_HEATMAP_COLOR_ASBUILT = 231;
		public static int ELEMENT_HEATMAP_COLOR_ASDESIGNEDUNCORRECTED = 232;
		public static int ELEMENT_HEATMAP_POINTCACHE = 192034;
		public static int ELEMENT_FULL_POINTCACHE = 294703;
	}
}
