namespace BackgroundSwitcher
{
	public class SmugMugPhotoCache : PhotoCacheCore<SmugMugPhoto> 
	{
		/// <summary>
		/// Keeps this service's cached photo lists apart from other sources'.
		/// </summary>
		protected override string CacheFolder
		{
			get { return Globals.SmugMugCacheFolder; }
		}

		/// <summary>
		/// Gets the name of the XML node for a photo. Just "SmugMugPhoto".
		/// </summary>
		protected override string PhotoXmlNodeName
		{
			get { return "SmugMugPhoto"; }
		}
	}
}
