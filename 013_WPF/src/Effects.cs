/*
 * Holds one shared static drop shadow, cast straight down with a wide blur and very low opacity.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace WPF
{
    public static class Effects
    {
        public static DropShadowEffect shadow = new DropShadowEffect
        {
            Color = new System.Windows.Media.Color { A = 0, R = 0, G = 0, B = 0, }, // Shadow Colour
            Direction = 270,
            Opacity = 0.05,
            BlurRadius = 30
        };
    }
}
