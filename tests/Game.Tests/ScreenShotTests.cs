/*
 * Checks the screenshot flow from loading the photo frames to saving and sharing a shot. Frames
 * come from the advertisement request, and one can be picked and then cleared. Taking a shot hides
 * the page, brings the HUD back, writes an image the size of the screen under DataDir, and gives
 * the same texture to the share page.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenShotTests : GameTest
{
    [Fact]
    public void AShotWithAFrameIsSavedAndShared()
    {
        StartPlay();
        WaitFor(() => PhotoFrame.Instance.GetPhotoFrameSuccessOnce);
        // Only the frames' advertisements, and a second load does not double them.
        PhotoFrame.Instance.GetPhotoFrame(false);
        WaitFor(() => PhotoFrame.Instance.GetPhotoFrameSuccess);
        // Hits counts requests to getadvertisement: two loads give two hits, and datas holds only
        // the two frame ids.
        Assert.Equal(2, Hits("getadvertisement"));
        Assert.Equal(new[] { 901, 902 }, PhotoFrame.Instance.datas.Select(d => d.id));

        var ui = UIScreenShot.Instance;
        ui.Show();
        Assert.False(UIHUD.Instance.content.activeSelf);
        Assert.Equal(2, ui.frame_list.items.Count(i => i.gameObject.activeSelf));
        var item = ui.frame_list.items[1];
        WaitFor(() => item.frame_pic.sprite != null);
        item.OnClick();
        WaitFor(() => ui.sel_frame.gameObject.activeSelf);
        // The chosen frame is a 1334-wide sprite with a 320 border on each side, which lets it be
        // nine-sliced to the screen.
        Assert.Equal(1334, ui.sel_frame.sprite.rect.width);
        Assert.Equal(new Vector4(320, 320, 320, 320), ui.sel_frame.sprite.border);
        Assert.True(item.toggle.isOn);
        ui.OnNoFrameBTClicked();
        Assert.False(ui.sel_frame.gameObject.activeSelf);
        Assert.False(item.toggle.isOn);

        ui.OnTakeShotBTClicked();
        WaitFor(() => UIScreenShotShare.Instance.gameObject.activeSelf);
        Assert.False(ui.gameObject.activeSelf);
        Assert.True(UIHUD.Instance.content.activeSelf);
        string first = ScreenShot.Instance.last_screenshot_filepath;
        Assert.StartsWith(DataDir, first);
        var jpg = new Texture2D(2, 2);
        Assert.True(jpg.LoadImage(File.ReadAllBytes(first)));
        // LoadImage decodes the saved file, so its size can be compared with the screen's.
        Assert.Equal((Screen.width, Screen.height), (jpg.width, jpg.height));
        Assert.Same(ScreenShot.Instance.last_screenshot_texture, UIScreenShotShare.Instance.shot.texture);
        Assert.DoesNotContain("ReadPixels was called", Output.ToString());

        // The next shot removes the last one.
        UIScreenShotShare.Instance.OnCloseBTClicked();
        ui.Show();
        ui.OnTakeShotBTClicked();
        WaitFor(() => ScreenShot.Instance.last_screenshot_filepath != first && File.Exists(ScreenShot.Instance.last_screenshot_filepath));
        // Only one file remains in screenshot_dir after the second shot.
        Assert.Single(Directory.GetFiles(ScreenShot.Instance.screenshot_dir));
    }
}
