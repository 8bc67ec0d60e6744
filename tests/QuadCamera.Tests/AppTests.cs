/*
 * Drives the Quad Camera app through the phone test harness and checks what shows on screen, what
 * is kept in settings and what is written to storage. Each test class builds on PhoneTest, whose
 * helpers start the app, send text commands through Do, find named controls, read the screen log
 * and wait for conditions. Most tests begin at MainPage, and many first take a collage so that
 * ViewPage holds a picture. Some tests set SettingsHelper values or the license flag directly
 * before acting.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using QuadCamera.Utilities;
using WindowsPhone;
using Xunit;

namespace QuadCamera.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void StartShowsMainPageWithHelpOnFirstLaunchOnly()
    {
        Assert.IsType<MainPage>(Phone.Page);
        Assert.Same(PhoneApplicationFrame.Current, Application.Current.RootVisual);
        // Help shows on the first launch; starting the app again below checks that this
        // first-launch state was kept, so Help stays collapsed.
        Assert.Equal(Visibility.Visible, Named<UIElement>("Help").Visibility);
        Assert.Equal(new[] { "about", "buy / unlock save" },
            Phone.Page.ApplicationBar.MenuItems.Cast<Microsoft.Phone.Shell.ApplicationBarMenuItem>().Select(i => i.Text));

        Phone.Start(typeof(App).Assembly);
        Assert.Equal(Visibility.Collapsed, Named<UIElement>("Help").Visibility);
    }

    [Fact]
    public void BackHidesTheHelpFirstThenClosesTheApp()
    {
        // The first back only closes the help overlay; the second back leaves the app.
        Do("back");
        Assert.True(Phone.Running);
        Assert.Equal(Visibility.Collapsed, Named<UIElement>("Help").Visibility);
        Do("back");
        Assert.False(Phone.Running);
        Assert.Contains("the app closed", Screen.ToString());
    }

    [Fact]
    public void ExceptionOnTheUiThreadShowsTheAppsMessageAndEndsTheApp()
    {
        // The exception is thrown later on the dispatcher, not inside the test, so the test must
        // wait for the app to stop before reading the screen.
        Phone.Page.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("broken"));
        WaitFor(() => !Phone.Running);
        Assert.Contains("[message box] Quad Camera: An unexpected error occurred. Application will be closed. [OK]", Screen.ToString());
        Assert.Contains("the app ended: InvalidOperationException: broken", Screen.ToString());
    }
}

public class CollageTests : PhoneTest
{
    [Fact]
    public void CameraTakesFourFramesIntoOneCollageWithBlackBorders()
    {
        var collage = TakeCollage();
        // The 2x2 layout is 990 by 750. The 4x1 and 4x2 cases below are 1970 wide, so each added
        // column adds 490 pixels; a second row adds 370 (380 to 750).
        Assert.Equal((990, 750), (collage.PixelWidth, collage.PixelHeight));
        Assert.Equal((0, 0, 0), Pixel(collage, 5, 5));
        // The centre of the collage falls on the border between the four frames, so it must be
        // black.
        Assert.Equal((0, 0, 0), Pixel(collage, 495, 375));
        Assert.Equal((255, 255, 255), Pixel(collage, 250, 50));
        var centres = new[] { Pixel(collage, 250, 190), Pixel(collage, 740, 190), Pixel(collage, 250, 560), Pixel(collage, 740, 560) };
        // Four different centre colours show that each quarter holds its own frame, not one frame
        // copied.
        Assert.Equal(4, centres.Distinct().Count());
    }

    [Theory]
    [InlineData("4x1", "LandscapeLeft", 1970, 380, 250, 50)]
    [InlineData("4x2", "LandscapeLeft", 1970, 750, 250, 50)]
    [InlineData("2x2", "LandscapeRight", 990, 750, 250, 330)]
    [InlineData("2x2", "PortraitUp", 750, 990, 330, 250)]
    public void LayoutGivesTheSizeAndOrientationTurnsTheFramesUpright(string layout, string orientation, int width, int height, int arrowX, int arrowY)
    {
        SettingsHelper.Layout = layout;
        Do("rotate " + orientation);
        var collage = TakeCollage();
        Assert.Equal((width, height), (collage.PixelWidth, collage.PixelHeight));
        // The same white test pixel moves as the phone turns, which shows that the frames are
        // rotated to stay upright for each orientation.
        Assert.Equal((255, 255, 255), Pixel(collage, arrowX, arrowY));
    }

    [Fact]
    public void SeriesDisablesTheAppBarAndIgnoresASecondStart()
    {
        WaitForCamera();
        SettingsHelper.Timer = 1;
        // The second camera tap comes while the timed series is running and must be ignored, and
        // the app bar must stay disabled until the series ends.
        Do("tap camera", "shutter full", "tap camera", "show");
        Assert.Contains("camera (disabled), settings (disabled), help (disabled) | menu: about (disabled)", Screen.ToString());
        WaitFor(() => Phone.Page is ViewPage);
        Do("back", "shutter half", "shutter release", "show");
        Assert.IsType<MainPage>(Phone.Page);
        Assert.EndsWith("app bar: camera, settings, help | menu: about, buy / unlock save", Screen.ToString().TrimEnd());
    }

    [Fact]
    public void SeriesThatLosesAFrameStaysOnTheCameraPageWithAMessage()
    {
        WaitForCamera();
        SettingsHelper.Timer = 1;
        // Deactivating during the timed series loses a frame, so the app reports the failure and
        // stays on MainPage instead of opening ViewPage.
        Do("tap camera", "deactivate", "wait 2", "activate");
        WaitFor(() => Screen.ToString().Contains("[message box] Quad Camera: The pictures could not be taken. [OK]"));
        Assert.True(Phone.Running);
        Assert.IsType<MainPage>(Phone.Page);
    }

    [Theory]
    [InlineData("grayscale")]
    [InlineData("sepia")]
    public void EffectRecoloursTheCollage(string effect)
    {
        SettingsHelper.Effect = effect;
        var (r, g, b) = Pixel(TakeCollage(), 250, 190);
        // Grayscale needs equal channels; sepia needs red above green above blue at the centre of
        // the first frame.
        Assert.True(effect == "grayscale" ? r == g && g == b : r > g && g > b);
    }

    [Fact]
    public void EffectsWorkOnKnownPixelsAndKeepAlpha()
    {
        var bitmap = new WriteableBitmap(2, 1);
        bitmap.Pixels[0] = unchecked((int)0x80FF0000);
        bitmap.Pixels[1] = unchecked((int)0xFFFFFFFF);
        Assert.Equal(unchecked((int)0x804C4C4C), bitmap.Grayscale().Pixels[0]);
        var sepia = bitmap.Sepia().Pixels;
        Assert.Equal(unchecked((int)0xFFFFFFEE), sepia[1]);
        // The alpha byte 0x80 of the first pixel must survive the sepia effect, as it does for
        // grayscale above.
        Assert.Equal(0x80, sepia[0] >> 24 & 255);
    }
}

public class SettingsTests : PhoneTest
{
    [Fact]
    public void SettingsPageShowsDefaultsAndKeepsChanges()
    {
        Do("tap settings");
        Assert.Equal(0.1, Named<Slider>("TimerSlider").Value);
        Assert.Equal("2x2", Named<ListPicker>("LayoutListPicker").SelectedItem);
        Assert.Equal("none", Named<ListPicker>("EffectListPicker").SelectedItem);
        Assert.True(Named<ToggleSwitch>("ShutterSoundToggleSwitch").IsChecked);

        // Starting the app again after these changes checks that they are read back from storage,
        // both by SettingsHelper and by the controls.
        Do("set TimerSlider 2", "set LayoutListPicker 4x2", "set EffectListPicker sepia", "set ShutterSoundToggleSwitch off", "back");
        Phone.Start(typeof(App).Assembly);
        Do("tap settings");
        Assert.Equal((2.0, "4x2", "sepia", false), (SettingsHelper.Timer, SettingsHelper.Layout, SettingsHelper.Effect, SettingsHelper.ShutterSound));
        Assert.Equal(2, Named<Slider>("TimerSlider").Value);
        Assert.Equal("4x2", Named<ListPicker>("LayoutListPicker").SelectedItem);
    }
}

public class ViewTests : PhoneTest
{
    [Fact]
    public void PictureZoomsBetweenFittedAndTwiceAndPansOnlyWhileZoomed()
    {
        TakeCollage();
        var transform = ShownTransform();
        // A fitted picture starts at scale 0.64; while it is fitted, drags do not pan.
        Assert.Equal(0.64, transform.ScaleX, 3);
        Do("gesture drag 10 5");
        Assert.Equal(0, transform.TranslateX);
        Do("gesture doubletap", "gesture drag 10 5");
        Assert.Equal((1.0, 10.0, 5.0), (transform.ScaleX, transform.TranslateX, transform.TranslateY));
        // A flick keeps panning after the gesture ends, so the test waits before reading the
        // offset: 10 from the drag plus 100 from the flick gives 110.
        Do("gesture flick 1000 0", "wait 1.5");
        Assert.Equal(110, transform.TranslateX);
        Do("gesture doubletap", "gesture pinch 4", "gesture pinch 0.5");
        // After these gestures the picture is back at the fitted scale with its pan offset reset.
        Assert.Equal((0.64, 0.0), (Math.Round(transform.ScaleX, 3), transform.TranslateX));
        Do("gesture pinch 3");
        // Pinching scales from the current value, so 0.64 × 3 gives 1.92.
        Assert.Equal(1.92, transform.ScaleX, 3);
    }

    [Fact]
    public void TrialSaveOffersTheStoreInstead()
    {
        TakeCollage();
        // Save is tried three times: buy opens the store, cancel does nothing, and back closes the
        // third message box while ViewPage stays open.
        Do("tap save", "tap buy", "tap save", "tap cancel", "tap save", "back");
        var screen = Screen.ToString();
        Assert.Contains("[message box] Save: Save is not available in trial version. Buy application to unlock this function. [buy] [cancel]", screen);
        // Only the buy choice may open the store, so its line must appear exactly once.
        Assert.Single(screen.Split('\n'), l => l.StartsWith("[store] details page of Applications"));
        Assert.IsType<ViewPage>(Phone.Page);
        Assert.DoesNotContain("[media library]", screen);
    }

    [Fact]
    public void PaidSaveWritesTheCollageToTheMediaLibrary()
    {
        LicenseInformation.PaidForTest = true;
        TakeCollage();
        // Files already in the media library folder are listed first so that the one new file from
        // this save can be found.
        var before = Directory.Exists(WriteableBitmapExtensions.MediaLibrary) ? Directory.GetFiles(WriteableBitmapExtensions.MediaLibrary) : [];
        Do("tap save");
        var saved = Directory.GetFiles(WriteableBitmapExtensions.MediaLibrary).Except(before).Single();
        var jpeg = File.ReadAllBytes(saved);
        // 0xFF 0xC0 is the JPEG baseline frame marker; the search stops early so that reading up
        // to frame + 8 stays inside the array.
        var frame = Enumerable.Range(0, jpeg.Length - 8).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
        // In that frame header the height comes at offsets 5 and 6 and the width at 7 and 8, so
        // the saved picture is 990 wide and 750 high.
        Assert.Equal((750, 990), (jpeg[frame + 5] << 8 | jpeg[frame + 6], jpeg[frame + 7] << 8 | jpeg[frame + 8]));
        Assert.Equal("Save successful", Named<TextBlock>("SaveTextBlock").Text);
        File.Delete(saved);
    }

    [Fact]
    public void AboutShowsTheVersionAndOpensTheSite()
    {
        Do("tap about", "tap WebsiteLink");
        Assert.Equal("version 1.0", Named<TextBlock>("VersionTextBlock").Text);
        Assert.Contains("[browser] http://www.developer-site.example/", Screen.ToString());
    }

    [Fact]
    public void BuyMenuOpensTheStore()
    {
        Do("tap buy / unlock save");
        Assert.Contains("[store] details page of Applications 00000000-0000-0000-0000-000000000000", Screen.ToString());
    }
}

public class LifecycleTests : PhoneTest
{
    /// <summary>
    /// The collage cache is the file WriteableBitmap.dat in the app's isolated storage.
    /// </summary>
    private static bool CacheExists() => IsolatedStorageFile.GetUserStoreForApplication().FileExists("WriteableBitmap.dat");

    [Fact]
    public void TombstoneRestoresTheCollageOnTheViewPage()
    {
        var before = TakeCollage().Pixels;
        Do("tombstone");
        WaitFor(() => Shown() != null);
        Assert.NotSame(typeof(ViewPage), Phone.Page.GetType());
        // After tombstoning, the restored picture must match the taken collage pixel for pixel,
        // and the cache file must be gone once it has been read back.
        Assert.Equal(before, Shown().Pixels);
        Assert.False(CacheExists());
        Do("back");
        Assert.Equal("MainPage", Phone.Page.GetType().Name);
    }

    [Fact]
    public void ClosingDropsTheCache()
    {
        TakeCollage();
        Do("deactivate", "activate");
        // Deactivating keeps the cache file, and activating again still shows the picture.
        Assert.True(CacheExists());
        Assert.NotNull(Shown());
        Do("back", "back");
        Assert.False(Phone.Running);
        // Closing the app with back deletes the cache, so a later launch does not restore an old
        // collage.
        Assert.False(CacheExists());
    }
}
