using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WPF
{
    internal static class CanvasUtils
    {
        /// <summary>
        /// Removes the canvas children named name, or, with nameStartsWith, those whose name starts
        /// with it (a group of temporary shapes such as the door-placing markers).
        /// </summary>
        internal static void RemoveFrameworkElements(Canvas canvas, string name, bool nameStartsWith)
        {
            var toRemove = canvas.Children.OfType<FrameworkElement>()
                .Where(e => nameStartsWith ? e.Name.StartsWith(name) : e.Name == name).ToList();
            foreach (var element in toRemove)
            {
                canvas.Children.Remove(element);
            }
        }
    }
}
