/*
 * Supplies Vladstudio wallpapers to the shared switcher code in CoreSwitcher. Initialise builds
 * the service client from the saved keycode and must run before GetPhotos. GetPhotos collects
 * photos from every enabled picture set in random order and returns them shuffled. The download
 * methods fetch images by URL and report a skipped or unusable picture by throwing VladException,
 * the exception type the class is declared with. CanSwitch applies the same enabled-set test that
 * GetPhotos starts from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Globalization;


namespace BackgroundSwitcher
{
	public class VladstudioSwitcher
		: CoreSwitcher<VladException>
	{
		private Vladstudio _vlad;

		//  ===========================================================================
		public override void Initialise()
		{
			_vlad = new Vladstudio(Globals.Settings.vladstudio_keycode);
		}

		//  ===========================================================================
		public override ArrayList GetPhotos()
		{
			List<VladPhoto> arr = new List<VladPhoto>();
			List<VladPictureSet> gallery_sets = new List<VladPictureSet>();

			foreach (VladPictureSet set in Globals.Settings.vladstudio_sets)
			{
				if (set.Enabled)
				{
					gallery_sets.Add(set);
				}
			}

			// Having no enabled set is an error here; a true CanSwitch rules this out.
			if (gallery_sets.Count == 0)
			{
				throw new SwitcherException(Resources.FailedToGetPhotos);
			}

			// Keep trying to get wallpapers from a random set until all sets exhausted
			while (gallery_sets.Count > 0)
			{
				// Each round tries one random remaining set and then removes it, so every enabled
				// set is tried exactly once, whether it succeeds or fails.
				int random_profile_index = Utilities.RandomNumber(0, gallery_sets.Count);

				VladPictureSet current_set = gallery_sets[random_profile_index];

				try
				{
					arr.AddRange(_vlad.GetPhotos(current_set));
				}
				catch (VladException ve)
				{
					// If only one profile then we will display this to the user later 
					if (gallery_sets.Count == 1)
					{
						// This fires for whichever set is tried last. With sets A and B, if A
						// fails and B then fails with nothing gathered, a SwitcherException
						// carries B's message. If either set returned photos, failures are dropped
						// and those photos are returned.
						if ((arr == null) || (arr.Count == 0))
						{
							throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.GenericFailedToSwitchMessage, ve.Message));
						}
					}
				}

				gallery_sets.Remove(current_set);
			}

			// Shuffling mixes photos from the different sets into one order.
			return Utilities.ShuffleArrayList(new ArrayList(arr));
		}

		//  ===========================================================================
		public override void PreparePhoto(IPhoto iphoto)
		{
		}

		//  ===========================================================================
		public override Size GetPhotoSize(IPhoto iphoto)
		{
			// It could be a panoramic, so we can't do anything here.
			return new Size(-1, -1);
		}

		//  ===========================================================================
		public override string GetPhotoAuthor(IPhoto iphoto)
		{
			// This is only used when there is more than one photoer, so we can
			// just return an empty string
			return string.Empty;
		}

		//  ===========================================================================
		public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
		{
			VladPhoto photo = iphoto as VladPhoto;

			// screen_size is not used. The full-size URL is fetched through the base class, and
			// the result is always true.
			DownloadFullSizePicture(photo.FullSize);

			return true;
		}

		//  ===========================================================================
		public override System.IO.Stream DownloadThumbnailToStream(IPhoto iphoto)
		{
			VladPhoto photo = (iphoto as VladPhoto);

			// A picture that should be skipped aborts the download by throwing.
			if (ShouldThisPictureBeSkipped(iphoto))
			{
				throw new VladException();
			}

			return DownloadPictureToStream(photo.Thumbnail);
		}

		//  ===========================================================================
		public override System.IO.Stream DownloadQuarterScreenToStream(IPhoto iphoto)
		{
			VladPhoto photo = iphoto as VladPhoto;

			if (ShouldThisPictureBeSkipped(iphoto))
			{
				throw new VladException();
			}

			// Uses the full-size URL, so the quarter-screen result is the whole image re-encoded.
			string url = photo.FullSize;

			using (Stream image_stream = DownloadPictureToStream(url))
			{
				try
				{
					using (Image quarter_screen_image = ImageUtilities.GetImageFromStream(image_stream))
					{
						// Pictures whose width and height fail Utilities.IsPictureOrientationOk
						// are rejected.
						if (!Utilities.IsPictureOrientationOk(quarter_screen_image.Width, quarter_screen_image.Height))
						{
							throw new VladException();
						}

						// The caller owns the returned MemoryStream; the downloaded stream and the
						// decoded image are disposed here.
						MemoryStream return_stream = new MemoryStream();
						ImageUtilities.SaveImage(quarter_screen_image, return_stream, System.Drawing.Imaging.ImageFormat.Jpeg);
						return return_stream;
					}
				}
				catch
				{
					// Any failure, including the orientation rejection above, is rethrown as a
					// bare VladException without the original message or inner exception.
					throw new VladException();
				}
			}
		}

		//  ===========================================================================
		public override System.IO.Stream DownloadFullSizePictureToStream(IPhoto iphoto)
		{
			// Full-size requests take the same path, so they get the same orientation check and
			// JPEG re-encoding.
			return DownloadQuarterScreenToStream(iphoto);
		}

		//  ===========================================================================
		public override bool CanSwitch
		{
			get
			{
				// Returns true as soon as one enabled set is found; a null or empty list gives
				// false.
				if (Globals.Settings.vladstudio_sets != null && Globals.Settings.vladstudio_sets.Count > 0)
				{
					foreach (VladPictureSet set in Globals.Settings.vladstudio_sets)
					{
						if (set.Enabled)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		//  ===========================================================================
		public override bool SupportsSendToWeb
		{
			get
			{
				return true;
			}
		}
	}
}
