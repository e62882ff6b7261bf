/*
 * Checks the results screen after a run that is moved near its end: trick screenshots fill the
 * displays newest first and unused displays are hidden. Sharing writes a PNG into the share folder
 * and prints an Android send intent, while a missing texture logs an error and sends nothing. An
 * e-mail intent carries recipient, subject, plain text from an HTML body and an attachment.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>Screenshots on the results screen, sharing one, e-mail.</summary>
public class ShareTests
{
    [Fact]
    public void TrickScreenshotsShowNewestFirstAndShareAsAPngIntent()
    {
        FirstStart();
        StartRun();
        WaitFor("JUMPING", 3);
        WaitFor("GROUNDED", 6);
        NearTheEnd();
        WaitFor("FINISH", 3);
        Texture2D[] taken = UnityEngine.Object.FindObjectOfType<ScreenshotHelper>().ScreenshotsTaken;
        Assert.NotEmpty(taken);
        // The newest screenshot, last in the list, goes to the first display.
        Assert.Same(taken[taken.Length - 1], TheGame.ScreenshotDisplays[0].texture);
        for (int i = taken.Length; i < TheGame.ScreenshotDisplays.Length; i++)
            Assert.False(TheGame.ScreenshotDisplays[i].transform.parent.gameObject.activeSelf);

        Do("click Share");
        byte[] png = File.ReadAllBytes(Path.Combine(Host.DataFolder, "files", "share", "boxyboarder.png"));
        // A PNG begins with the byte 0x89 followed by the letters PNG.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        // Bytes 18 and 19 are the low two bytes of the big-endian width in the PNG header, so the
        // image is 640 wide.
        Assert.Equal(640, png[18] * 256 + png[19]);
        string intent = Host.Printed.Find(line => line.Contains("startActivity"));
        Assert.Contains("act=android.intent.action.SEND typ=image/*", intent);
        Assert.Contains("android.intent.extra.STREAM=content://com.lordalia.boxyboarder.fileprovider/share/boxyboarder.png", intent);
        Assert.Contains("Look at this sweet trick", intent);
        Assert.Contains("http://www.game-homepage.example/", intent);
        Assert.Contains("GA event Social/share_screenshot/Sharing Screenshot/0", Host.Printed);

        TheGame.ScreenshotDisplays[0].texture = null;
        Host.Printed.Clear();
        Do("click Share");
        // With no texture the share logs this error and starts no activity.
        Assert.Contains("Error: Cannot share image: ImageSource.texture is null.", Host.Logs);
        Assert.DoesNotContain(Host.Printed, line => line.Contains("startActivity"));
    }

    [Fact]
    public void EmailCarriesRecipientSubjectHtmlBodyAndAttachment()
    {
        FirstStart();
        string log = Path.Combine(Host.DataFolder, "files", "share", "log.txt");
        // The attachment must exist in the share folder for the content URI to point at it.
        Directory.CreateDirectory(Path.GetDirectoryName(log));
        File.WriteAllText(log, "log");
        SharingHelpers.Email("a@b.example", "Hi", "<b>bold</b> text", true, log);
        string intent = Host.Printed.Find(line => line.Contains("startActivity"));
        Assert.Contains("typ=message/rfc822", intent);
        Assert.Contains("android.intent.extra.EMAIL=[\"a@b.example\"]", intent);
        Assert.Contains("android.intent.extra.SUBJECT=\"Hi\"", intent);
        // With the HTML flag set, tags are stripped from the text: bold text.
        Assert.Contains("android.intent.extra.TEXT=\"bold text\"", intent);
        Assert.Contains("android.intent.extra.STREAM=content://com.lordalia.boxyboarder.fileprovider/share/log.txt", intent);
    }
}
