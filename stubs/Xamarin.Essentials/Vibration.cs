// Stand-in for Xamarin.Essentials.Vibration (the phone's vibrator): records each vibration.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static IList<TimeSpan> Vibrations { get; } = new List<TimeSpan>();

        public static void Vibrate(double duration) => Vibrations.Add(TimeSpan.FromMilliseconds(duration));
    }
}
