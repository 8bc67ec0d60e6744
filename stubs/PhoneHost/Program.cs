// The start: a console program that plays the phone. It starts the app held in landscape, then reads one command a
// line from standard input on its own thread and hands each to the app's UI thread; end of input ends it.
using System;
using System.Threading;
using WindowsPhone;

Phone.Start(typeof(QuadCamera.App).Assembly);
new Thread(() =>
{
    for (var line = Console.ReadLine(); line != null && Phone.Running; line = Console.ReadLine())
        Phone.Command(line);
    Environment.Exit(0);
}) { IsBackground = true }.Start();
Phone.WaitForEnd();
