// Stand-in for Xamarin.Forms.PinchZoomImage: the view that lets a finger zoom its content. The host has
// no fingers, so it only holds its content.
namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}
