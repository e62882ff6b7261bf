/*
 * Shares the RawImage's texture, with a fixed message and link, through SharingHelpers, logging
 * failures instead of letting them escape.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShareRawImageAsScreenshot : MonoBehaviour {
	const string ShareMessage = "Look at this sweet trick I pulled off in Boxy Boarder! ";
	const string ShareUrl = "http://www.game-homepage.example/";

	public RawImage ImageSource;

	public void ShareImage () {
		if (ImageSource == null) {
			Debug.LogError ("Cannot share image: ImageSource is null.");
			return;
		}

		// A texture that is not a Texture2D also stops here, because the cast then yields null.
		if (ImageSource.texture as Texture2D == null) {
			Debug.LogError ("Cannot share image: ImageSource.texture is null.");
			return;
		}
		try {
			SharingHelpers.Share (ShareMessage, ShareUrl, ImageSource.texture as Texture2D);
		} catch (Exception ex) {
			Debug.LogError ("Cannot share image - an error occurred:");
			Debug.LogException (ex);
		}
        // Logged even when sharing threw, but not after an early return.
        AnalyticsEventLog.LogEvent("Social", "share_screenshot", "Sharing Screenshot");
    }

}
