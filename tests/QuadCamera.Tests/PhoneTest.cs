/*
 * Gives xunit tests a base that starts the app afresh for each test, with helpers that send host
 * commands, find named elements on the current page, poll for conditions and read the picture the
 * view page shows. The constructor clears storage and captures printed output in Screen; Dispose
 * restores the licence flag and console output.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Marketplace;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadCamera.Tests;

/// <summary>Each test starts the app on a freshly installed phone and plays it through the host's commands.</summary>
public abstract class PhoneTest : IDisposable
{
    protected readonly StringWriter Screen = new();

    protected PhoneTest()
    {
        // Removing the store first means the app finds no file saved by an earlier test.
        IsolatedStorageFile.GetUserStoreForApplication().Remove();
        Phone.Out = TextWriter.Synchronized(Screen);
        Phone.Start(typeof(App).Assembly);
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands)
            Phone.Command(command);
    }

    protected static T Named<T>(string name) => (T)Phone.Page.FindName(name);

    protected static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms up to 300 times, about 15 seconds, then asserts once more so a timeout
        // fails the test.
        for (var i = 0; i < 300 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    /// <summary>The camera button is enabled once the camera reports ready.</summary>
    protected static void WaitForCamera() =>
        WaitFor(() => Phone.Page.ApplicationBar.Buttons.Cast<Microsoft.Phone.Shell.ApplicationBarIconButton>().First().IsEnabled);

    /// <summary>Takes a collage with the camera button and returns the bitmap the view page shows.</summary>
    protected static WriteableBitmap TakeCollage()
    {
        WaitForCamera();
        Do("tap camera");
        // Waits for both the page switch and a bitmap on the image.
        WaitFor(() => Phone.Page.GetType().Name == "ViewPage" && Shown() != null);
        return Shown();
    }

    private static Image ShownImage() => Named<FrameworkElement>("Picture")?.FindName("Image") as Image;

    protected static WriteableBitmap Shown() => ShownImage()?.Source as WriteableBitmap;

    protected static CompositeTransform ShownTransform() => (CompositeTransform)ShownImage().RenderTransform;

    protected static (int R, int G, int B) Pixel(WriteableBitmap bitmap, int x, int y)
    {
        // Pixels hold ARGB ints row by row; 0xFF3050C0 gives (0x30, 0x50, 0xC0), with alpha
        // dropped.
        var p = bitmap.Pixels[y * bitmap.PixelWidth + x];
        return (p >> 16 & 255, p >> 8 & 255, p & 255);
    }

    public void Dispose()
    {
        LicenseInformation.PaidForTest = false;
        Phone.Out = Console.Out;
    }
}
