using System;
using System.IO;
using UnityEngine;

internal static class SharingHelpers
{
	private static byte[] ByteArr0 = new byte[0];
	private static readonly string DatedFileStringFormat = "yyyyMMdd_HHmmss";
	
	private static string cachedDataDirectory = null;
	private static AndroidSharer sharer = null;

	/// <summary>
	/// Gets the root of the data directory.
	/// </summary>
	public static string DataDirectoryRoot
	{
		get
		{
			if (cachedDataDirectory == null)
			{
				// The Android app data dir plus "files"; saveDataLocal builds the same path, so
				// both point at the same share folder.
				cachedDataDirectory = Path.Combine(getDataDir(), "files");
			}
			return cachedDataDirectory;
		}
	}

	/// <summary>
	/// Gets the path of the outgoing content directory.
	/// This is where screenshots are stored.
	/// </summary>
	public static string OutgoingShareDirectory
	{
		get
		{
			return Path.Combine(DataDirectoryRoot, "share");
		}
	}

	/// <summary>
	/// Attempt to create a Share feature for the game.
	/// </summary>
	public static void Share(string message, string url = null, Texture2D image = null)
	{
		// trim input
		if (message == null)
		{
			message = string.Empty;
		}
		if (url == null)
		{
			url = string.Empty;
		}

		// An empty array means no image; shareContent uses its length to pick text-only sharing.
		byte[] imgArr = image == null ? ByteArr0 : image.EncodeToPNG();

		Debug.Log("Share(): " + message + ", " + url + ", imgSize=" + imgArr.Length);

		shareContent(message, url, imgArr);

		Debug.Log("Share() exit");
	}

	/// <summary>
	/// Send an email to a given address with a given subject and body. OPTIONALLY:
	/// attach log file if not null.
	/// </summary>
	public static void Email(string toAddress, string subject, string body, bool isBodyHtml, string logFile = null)
	{
		sendEmail(toAddress, subject, body, isBodyHtml ? 1 : 0, logFile);
	}

	private static AndroidSharer SharerInst
	{
		get
		{
			if (sharer == null)
			{
				sharer = new AndroidSharer();
			}
			return sharer;
		}
	}

	private static void shareContent(string message, string url, byte[] pngImageData)
	{
		// Any Java bridge failure is logged and swallowed, so Share never throws to the caller.
		try
		{
			// Only append whitespace to URL if we have a URL.
			message = message + (string.IsNullOrEmpty(message) ? string.Empty : " ") + url;
			if (pngImageData.Length < 1)
			{
				SharerInst.ShareMessage(message);
			}
			else
			{
				SharerInst.ShareImage(message, pngImageData);
			}
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	private static void sendEmail(string toAddr, string subject, string body, int bodyIsHtml, string attachmentFilepath)
	{
		SharerInst.SendEmail(toAddr, subject, body, bodyIsHtml != 0, attachmentFilepath);
	}

	private static string getDataDir()
	{
		return SharerInst.DataDir;
	}

	private static string escapeString(string s)
	{
		// EscapeURL writes spaces as '+', which this swaps for percent-encoding "%20".
		return WWW.EscapeURL(s).Replace("+", "%20");
	}

	/// <summary>
	/// Gets a string formatted for the current date/time that is suitable for appending
	/// to directory and file names in a filesystem.
	/// </summary>
	/// <returns>The dated file string.</returns>
	public static string GetDatedFileString()
	{
		return GetDatedFileString(DateTime.UtcNow, 0);
	}

	/// <summary>
	/// Gets a string formatted for the supplied referenceTime using UTC time. This is
	/// suitable for appending to directory and file names in a filesystem.
	/// 
	/// Returns strings of the form: 20141223_132435
	/// Where number of seconds represented by digits in string: 20141223_132435.42342
	///  as SubSecondDigits increases by 1, more decimal digits are included in the string representation.
	///  
	/// Valid range for SubSecondDigits: [0,7]. Input > 7 is clamped at 7.
	///  7 is the correct resolution due to DateTime's use of "ticks" to represent time (where each tick == 100ns)
	/// </summary>
	/// <returns>The dated file string.</returns>
	/// <param name="referenceTime">Reference time.</param>
	/// <param name="subSecondDigits">Sub second digits.</param>
	public static string GetDatedFileString(DateTime referenceTime, int subSecondDigits)
	{
		if (subSecondDigits < 0)
		{
			throw new ArgumentOutOfRangeException("GetDatedFileString: subSecondDigits cannot be negative.");	
		}
		if (subSecondDigits == 0)
		{				
			return referenceTime.ToString(DatedFileStringFormat);
		}
		if (subSecondDigits > 7)
		{
			Debug.LogWarning("GetDatedFileString can only provide up to 7 digits of resolution, but requested " + subSecondDigits);
			subSecondDigits = 7;
		}
		// Adds one "f" per digit after an underscore, e.g. 3 digits gives format
		// "yyyyMMdd_HHmmss_fff".
		string subSecondDigitsString = "_" + new string('f', subSecondDigits);
		return referenceTime.ToString(DatedFileStringFormat + subSecondDigitsString);
	}

	private class AndroidSharer
	{
		/// <summary>
		/// This authority must match the FileProvider declared in the Android manifest, or
		/// getUriForFile throws.
		/// </summary>
		private const string LORDALIA_FILEPROVIDER = "com.lordalia.boxyboarder.fileprovider";

		/// <summary>
		/// The Java objects are fetched once per sharer, and the sharer itself is created once and
		/// reused.
		/// </summary>
		private readonly AndroidJavaObject CurAct = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		private readonly AndroidJavaClass IntentClass = new AndroidJavaClass("android.content.Intent");
		private readonly AndroidJavaClass FileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider");
		private readonly AndroidJavaClass HtmlClass = new AndroidJavaClass("android.text.Html");

		/// <summary>
		/// The value of Android's Intent.FLAG_GRANT_READ_URI_PERMISSION.
		/// </summary>
		private const int Intent_FLAG_GRANT_READ_URI_PERMISSION = 1;
		/// <summary>
		/// The value of Android's PackageManager.MATCH_DEFAULT_ONLY.
		/// </summary>
		private const int PackageManager_MATCH_DEFAULT_ONLY = 65536;

		private const string Intent_ACTION_SEND = "android.intent.action.SEND";
		private const string Intent_EXTRA_EMAIL = "android.intent.extra.EMAIL";
		private const string Intent_EXTRA_STREAM = "android.intent.extra.STREAM";
		private const string Intent_EXTRA_TEXT = "android.intent.extra.TEXT";
		private const string Intent_EXTRA_SUBJECT = "android.intent.extra.SUBJECT";
		private const string MIME_TEXT = "text/plain";
		private const string MIME_IMAGE = "image/*";
		private const string MIME_EMAIL = "message/rfc822";

		public void ShareMessage(string message)
		{
			Debug.Log("Android share text=" + message);

			AndroidJavaObject newIntent = buildShareIntent(message, null);

			presentWithChooser(newIntent);
		}

		public void ShareImage(string message, byte[] pngImageData)
		{
			Debug.Log("Android share multimedia msg=" + message + ", imgSize=" + pngImageData.Length);

			// Save the file local, get a content URI for it, stream it to that content URI for sharing 
			string filepath = saveDataLocal(CurAct, pngImageData);
			AndroidJavaObject resourceUri = getContentUri(CurAct, filepath);
			// A null URI is only logged; the intent is still built, as text-only with the image
			// MIME type.
			if (resourceUri == null)
			{
				Debug.LogWarning("URI was null, image was not saved.");
			}

			// Equivalent Java snippet:
			// https://developer.android.com/training/secure-file-sharing/share-file.html
			AndroidJavaObject newIntent = buildShareIntent(message, resourceUri);
			addPermissions(CurAct, newIntent, resourceUri);

			presentWithChooser(newIntent);
		}

		public void SendEmail(string toAddr, string subject, string body, bool bodyIsHtml, string attachmentFilepath)
		{
			Debug.Log("Android send email to=" + toAddr + ", subject=" + subject + ", body=" + body + ", attachFile=" + attachmentFilepath);

			// Setup the intent
			AndroidJavaObject newIntent = null;

			// Nonnull attachment case
			AndroidJavaObject resourceUri = string.IsNullOrEmpty(attachmentFilepath) ? null : getContentUri(CurAct, attachmentFilepath);
			newIntent = buildEmailIntent(toAddr, subject, body, bodyIsHtml, resourceUri);
			if (resourceUri != null)
			{
				addPermissions(CurAct, newIntent, resourceUri);
			}
			presentWithChooser(newIntent);
		}

		public string DataDir
		{
			get { return getDataDir(CurAct); }
		}

		private string getDataDir(AndroidJavaObject context)
		{
			return context.Call<AndroidJavaObject>("getApplicationInfo").Get<string>("dataDir");
		}

		private AndroidJavaObject buildShareIntent(string message, AndroidJavaObject uri)
		{
			AndroidJavaObject newIntent = new AndroidJavaObject("android.content.Intent", Intent_ACTION_SEND);
			// setType and putExtra return the Intent, so they are called with an AndroidJavaObject
			// return type.
			newIntent.Call<AndroidJavaObject>("setType", uri == null ? MIME_TEXT : MIME_IMAGE); // Text / Image Mimetype
			if (uri != null)
			{
				newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_STREAM, uri);
			}
			if (!string.IsNullOrEmpty(message))
			{
				newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, message);
			}
			return newIntent;
		}

		private AndroidJavaObject buildEmailIntent(string toAddr, string sub, string bod, bool bodIsHtml = false, AndroidJavaObject attachmentUri = null)
		{
			AndroidJavaObject newIntent = new AndroidJavaObject("android.content.Intent", Intent_ACTION_SEND);
			newIntent.Call<AndroidJavaObject>("setType", MIME_EMAIL);
			// EXTRA_EMAIL takes a string array, even for a single recipient.
			newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_EMAIL, new string[] { toAddr });
			newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_SUBJECT, sub);
			if (!bodIsHtml)
			{
				newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, bod);
			}
			else
			{
				// An HTML body goes through Html.fromHtml so mail apps get styled text instead of
				// raw tags.
				newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, HtmlClass.CallStatic<AndroidJavaObject>("fromHtml", bod));
			}
			if (attachmentUri != null)
			{
				newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_STREAM, attachmentUri);
			}
			return newIntent;
		}

		/// <summary>
		/// Saves the passed png data to a file, then returns the path to that file.
		/// </summary>
		private string saveDataLocal(AndroidJavaObject context, byte[] imageData)
		{
			// One fixed name, so each share overwrites the previous image.
			const string kFileName = "boxyboarder.png";

			string fullFilepath = getDataDir(context);
			fullFilepath = Path.Combine(fullFilepath, "files");
			fullFilepath = Path.Combine(fullFilepath, "share");
			
			try
			{
				Directory.CreateDirectory(fullFilepath); // idempotent, cheap.
				fullFilepath = Path.Combine(fullFilepath, kFileName);
				if (File.Exists(fullFilepath))
				{
					// The old file is removed first, so a failed write does not leave a stale
					// image that looks like the new one.
					File.Delete(fullFilepath);
				}
				File.WriteAllBytes(fullFilepath, imageData);
				if (!File.Exists(fullFilepath))
				{
					Debug.LogError("Failed to create image file at " + fullFilepath);
				}
				else
				{
					Debug.Log("Created image file at " + fullFilepath);
				}
			}
			catch(Exception e)
			{
				Debug.Log("saveDataLocal failed, could not copy image for sharing:");
				Debug.LogException(e);
				// A null path makes getContentUri fail and return null, so the image is dropped
				// and sharing goes on.
				return null;
			}

			return fullFilepath;

		}

		/// <summary>
		/// Gets the content URI for an icon
		/// </summary>
		private AndroidJavaObject getContentUri(AndroidJavaObject context, string fullPathToFile)
		{
			try
			{
				AndroidJavaObject newFile = new AndroidJavaObject("java.io.File", fullPathToFile);

				Debug.Log("getContentUri context=" + context + ", file=" + newFile.Call<string>("toString"));

				return FileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", context, LORDALIA_FILEPROVIDER, newFile);
			}
			catch(Exception e)
			{
				Debug.Log("getContentUri failed, could not copy image for sharing:");
				Debug.LogException(e);
				return null;
			}
			
		}

		private void addPermissions(AndroidJavaObject context, AndroidJavaObject newIntent, AndroidJavaObject uri)
		{
			if (uri == null)
			{
				return;
			}

			// Setting the grant flag on the intent is enough for the receiving app; the explicit
			// per-package grants below run only if addFlags throws.
			bool newWay = true;
			if (newWay)
			{
				try
				{
					newIntent.Call<AndroidJavaObject>("addFlags", Intent_FLAG_GRANT_READ_URI_PERMISSION);
					return;
				}
				catch
				{
				}
			}

			AndroidJavaObject pm = context.Call<AndroidJavaObject>("getPackageManager");
			// Gives read access to each app that can handle the intent.
			AndroidJavaObject resInfoList = pm.Call<AndroidJavaObject>("queryIntentActivities", newIntent, PackageManager_MATCH_DEFAULT_ONLY);
			int count = resInfoList.Call<int>("size");
			for (int i = 0; i < count; ++i)
			{
				AndroidJavaObject resolveInfo = resInfoList.Call<AndroidJavaObject>("get", i);
				AndroidJavaObject actInfo = resolveInfo.Get<AndroidJavaObject>("activityInfo");
				string packageName = actInfo.Get<string>("packageName");
				context.Call("grantUriPermission", packageName, uri, Intent_FLAG_GRANT_READ_URI_PERMISSION);
			}
		}

		private void presentWithChooser(AndroidJavaObject intent)
		{
			// Always shows the chooser with the "Share..." title, also for e-mail, instead of
			// opening a default app.
			AndroidJavaObject newChooser = IntentClass.CallStatic<AndroidJavaObject>("createChooser", intent, "Share...");
			CurAct.Call("startActivity", newChooser);
		}
	}
}
